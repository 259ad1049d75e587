// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum SurvivorIndex { None = -1 }

    public static class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => defs;
        internal static void Register(SurvivorDef def)
        {
            if (!def || defs.Contains(def)) return;
            def.survivorIndex = (SurvivorIndex)defs.Count;
            defs.Add(def);
        }
    }
}
