// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }

    public class EffectDef
    {
        public GameObject prefab;
        public string prefabName;
        public EffectIndex index = EffectIndex.Invalid;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; prefabName = effectPrefab ? effectPrefab.name : null; }
    }

    public static class EffectCatalog
    {
        static readonly List<EffectDef> defs = new List<EffectDef>();
        /// <summary>
        /// Indices follow call order; the game fills this catalog from content packs.
        /// </summary>
        internal static void Register(EffectDef def)
        {
            if (def == null || !def.prefab || defs.Contains(def)) return;
            def.index = (EffectIndex)defs.Count;
            defs.Add(def);
        }
    }
}
