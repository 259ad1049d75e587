/*
 * Dims a light from the intensity it first had to zero over duration seconds, and restarts the
 * fade each time the component is enabled.
 */
using UnityEngine;

namespace ShadowTheHedgehog.Modules {
    // Fades a light's intensity to zero over its duration each time it is enabled.
    public class FadeLight : MonoBehaviour {
        public float duration = 0.25f;
        Light lightComponent;
        float startIntensity;
        float age;

        void OnEnable() {
            if (!lightComponent) lightComponent = GetComponent<Light>();
            if (lightComponent) {
                // The intensity is captured only while startIntensity is still zero, so later
                // enables start from the first value and not from a faded one.
                if (startIntensity <= 0f) startIntensity = lightComponent.intensity;
                lightComponent.intensity = startIntensity;
            }
            age = 0f;
        }

        void Update() {
            if (!lightComponent) return;
            age += Time.deltaTime;
            lightComponent.intensity = Mathf.Lerp(startIntensity, 0f, Mathf.Clamp01(age / Mathf.Max(0.01f, duration)));
        }
    }
}
