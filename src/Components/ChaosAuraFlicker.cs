/*
 * Makes the assigned aura light flicker by giving it a new random intensity between 1 and 2.2
 * every 0.05 seconds.
 */
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    public class ChaosAuraFlicker : MonoBehaviour {
        public Light auraLight;

        float timer;

        void Update() {
            timer -= Time.deltaTime;
            if (timer <= 0f && auraLight) {
                timer = 0.05f;
                auraLight.intensity = Random.Range(1f, 2.2f);
            }
        }
    }
}
