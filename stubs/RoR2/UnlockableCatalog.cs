// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;

namespace RoR2
{
    public enum UnlockableIndex { None = -1 }

    public static class UnlockableCatalog
    {
        static readonly List<UnlockableDef> defs = new List<UnlockableDef>();
        internal static void Register(UnlockableDef def)
        {
            if (!def || defs.Contains(def)) return;
            def.index = (UnlockableIndex)defs.Count;
            defs.Add(def);
        }
        public static UnlockableDef GetUnlockableDef(string name)
        {
            foreach (var d in defs) if (d.cachedName == name) return d;
            return null;
        }
    }
}
