using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    // plays a sound when its object is born
    public class SoundOnStart : MonoBehaviour
    {
        public string soundString;
        /// <summary>
        /// soundString must be set before Start runs, since the sound plays once at that point.
        /// </summary>
        void Start() { RoR2.Util.PlaySound(soundString, gameObject); }
    }
}
