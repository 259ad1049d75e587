// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class CharacterSelectSurvivorPreviewDisplayController : MonoBehaviour
    {
        [Serializable]
        public struct SkillChangeResponse { public SkillFamily triggerSkillFamily; public SkillDef triggerSkill; }
        [Serializable]
        public struct SkinChangeResponse { public SkinDef triggerSkin; }
        public GameObject bodyPrefab;
        public SkillChangeResponse[] skillChangeResponses = new SkillChangeResponse[0];
        public SkinChangeResponse[] skinChangeResponses = new SkinChangeResponse[0];
    }
}
