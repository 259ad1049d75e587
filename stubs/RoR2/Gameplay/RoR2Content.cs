// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Make("bdHiddenInvincibility");
            static BuffDef Make(string name)
            {
                var b = ScriptableObject.CreateInstance<BuffDef>();
                b.name = name; b.isHidden = true;
                BuffCatalog.Register(b);
                return b;
            }
        }
    }
}
