// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class BodyCatalog
    {
        static readonly List<GameObject> bodies = new List<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => bodies;

        internal static void Register(GameObject prefab)
        {
            if (!prefab || bodies.Contains(prefab) || !prefab.GetComponent<CharacterBody>()) return;
            // Indices follow registration order here, whereas RoR2 numbers bodies after sorting
            // the prefabs by name.
            prefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)bodies.Count;
            bodies.Add(prefab);
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < bodies.Count; i++) if (bodies[i] && bodies[i].name == bodyName) return (BodyIndex)i;
            return BodyIndex.None;
        }
        public static GameObject GetBodyPrefab(BodyIndex index) => (int)index >= 0 && (int)index < bodies.Count ? bodies[(int)index] : null;
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));

        public static CharacterBody Spawn(string bodyName, Vector3 position, TeamIndex team, int skinIndex = 0)
        {
            var prefab = FindBodyPrefab(bodyName);
            if (!prefab) return null;
            var obj = Object.Instantiate(prefab, position, Quaternion.identity);
            var tc = obj.GetComponent<TeamComponent>();
            if (tc) tc.teamIndex = team;
            var ml = obj.GetComponent<ModelLocator>();
            var skins = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skins) skins.ApplySkin(skinIndex);
            return obj.GetComponent<CharacterBody>();
        }
    }
}
