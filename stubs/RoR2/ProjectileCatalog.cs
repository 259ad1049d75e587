// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class ProjectileCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static void Register(GameObject prefab) { if (prefab && !prefabs.Contains(prefab)) prefabs.Add(prefab); }
        public static int FindProjectileIndex(string name)
        {
            for (int i = 0; i < prefabs.Count; i++) if (prefabs[i] && prefabs[i].name == name) return i;
            return -1;
        }
    }
}
