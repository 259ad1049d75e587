// Stand-in for R2API: written from this mod's calls, not the library itself.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = Object.Instantiate(g, EngineLoop.AssetRoot.transform);
            clone.name = nameToSet;
            return clone;
        }
    }
}
