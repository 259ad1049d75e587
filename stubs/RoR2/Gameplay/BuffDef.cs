// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden, isCooldown;
        public EliteDef eliteDef;
    }

    public class EliteDef : ScriptableObject { }
}
