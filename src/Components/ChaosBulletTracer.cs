/*
 * Moves a bullet tracer head from the shot's start to its hit point at a fixed speed, then stops
 * its particles and light and removes the effect. Start reads both endpoints once from the
 * effect's data. Update moves the head forward each frame, and Arrive runs once when the full
 * distance is covered.
 */
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    public class ChaosBulletTracer : MonoBehaviour {
        public float speed = 400f;
        public GameObject head;

        Vector3 start;
        Vector3 end;
        Vector3 direction;
        float distance;
        float traveled;
        bool arrived;

        void Start() {
            RoR2.EffectComponent fx = GetComponent<RoR2.EffectComponent>();
            RoR2.EffectData data = fx ? fx.effectData : null;

            end = transform.position;
            start = end;
            if (data != null) {
                end = data.origin;
                // The start is the child-locator transform named in the effect data when it
                // resolves, else the plain start point in the data.
                Transform from = data.ResolveChildLocatorTransformReference();
                start = from ? from.position : data.start;
            }

            Vector3 segment = end - start;
            distance = segment.magnitude;
            // At zero length, for example with no effect data so that start equals end, the head
            // faces along this object's forward axis and arrives on the first Update.
            direction = distance > 0.001f ? segment / distance : transform.forward;

            if (head) {
                head.transform.SetPositionAndRotation(start, RoR2.Util.QuaternionSafeLookRotation(direction));
                head.SetActive(true);
            }
        }

        void Update() {
            if (arrived) return;

            // At the default 400 units per second, a 100-unit shot reaches its end in 0.25
            // seconds. Clamping puts the head exactly on the end point instead of past it.
            traveled += speed * Time.deltaTime;
            if (traveled >= distance) {
                traveled = distance;
                Arrive();
            }

            if (head) head.transform.position = start + direction * traveled;
        }

        void Arrive() {
            arrived = true;
            //Stop emitting and let the live particles fade out
            if (head) {
                foreach (ParticleSystem ps in head.GetComponentsInChildren<ParticleSystem>())
                    ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                Light pointLight = head.GetComponent<Light>();
                if (pointLight) pointLight.enabled = false;
            }
            // The 0.25 second delay gives the stopped particles time to fade before the object is
            // removed.
            Destroy(gameObject, 0.25f);
        }
    }
}
