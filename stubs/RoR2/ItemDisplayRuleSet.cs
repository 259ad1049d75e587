// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using UnityEngine;

namespace RoR2
{
    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup { }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }
}
