// Stand-in for CustomEmotesAPI: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace EmotesAPI
{
    public static class CustomEmotesAPI
    {
        public static readonly List<(GameObject bodyPrefab, GameObject rigToAnimate, int meshPos, bool hideMeshes)> importedArmatures = new List<(GameObject, GameObject, int, bool)>();

        public static void ImportArmature(GameObject bodyPrefab, GameObject rigToAnimate, int meshPos = 0, bool hideMeshes = true)
            => importedArmatures.Add((bodyPrefab, rigToAnimate, meshPos, hideMeshes));
    }
}
