// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;

namespace RoR2
{
    public static class BuffCatalog
    {
        static readonly List<BuffDef> buffs = new List<BuffDef>();
        public static IEnumerable<BuffDef> allBuffDefs => buffs;
        /// <summary>
        /// Indices follow call order; the game assigns them from content packs.
        /// </summary>
        public static void Register(BuffDef def)
        {
            if (!def || buffs.Contains(def)) return;
            def.buffIndex = (BuffIndex)buffs.Count;
            buffs.Add(def);
        }
        public static BuffDef GetBuffDef(BuffIndex i) => (int)i >= 0 && (int)i < buffs.Count ? buffs[(int)i] : null;
        public static BuffIndex FindBuffIndex(string buffName)
        {
            foreach (var b in buffs) if (b.name == buffName) return b.buffIndex;
            return BuffIndex.None;
        }
    }
}
