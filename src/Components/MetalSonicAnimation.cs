using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    // Added to the body by ShadowTheHedgehogCharacter; nothing reads it and it has no settings or behaviour of its own.
    public class MetalSonicAnimation : MonoBehaviour
    {
    }
}
