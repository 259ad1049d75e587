/*
 * Holds only data: an on/off flag and a starting color.
 */
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    public class ShadowAmmoText : MonoBehaviour
    {
        public bool active = false;

        public Color originalColor = Color.white;
    }
}
