// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public class JitterBoneBlacklist : MonoBehaviour { }
}
