/*
 * Freezes a character while it carries the time-stop debuff. Start records and zeroes the speed of
 * every animator under the model; each fixed step re-zeroes them and, where this instance has
 * authority, cancels movement. Once the body or the debuff is gone the component removes itself
 * and OnDestroy restores the recorded speeds.
 */
using System.Collections.Generic;
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.Components {
    public class TimeStopFreezer : MonoBehaviour {
        private CharacterBody body;
        private TemporaryOverlayInstance overlay;
        /// <summary>
        /// Filled in step with savedSpeeds in Start, so savedSpeeds[i] belongs to animators[i].
        /// </summary>
        private readonly List<Animator> animators = new List<Animator>();
        private readonly List<float> savedSpeeds = new List<float>();
        private Rigidbody rigidBody;

        private void Start() {
            body = GetComponent<CharacterBody>();
            if (!body) {
                // Without a CharacterBody the component removes itself; OnDestroy then finds empty
                // lists and restores nothing.
                Destroy(this);
                return;
            }

            rigidBody = GetComponent<Rigidbody>();

            Transform modelTransform = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (modelTransform) {
                foreach (Animator animator in modelTransform.GetComponentsInChildren<Animator>()) {
                    animators.Add(animator);
                    savedSpeeds.Add(animator.speed);
                    animator.speed = 0f;
                }

                CharacterModel model = modelTransform.GetComponent<CharacterModel>();
                Material mat = null;
                if (model && mat) {
                    overlay = TemporaryOverlayManager.AddOverlay(model.gameObject);
                    overlay.originalMaterial = mat;
                    overlay.duration = 60f;
                    overlay.animateShaderAlpha = false;
                    overlay.destroyComponentOnEnd = false;
                    overlay.destroyObjectOnEnd = false;
                    overlay.inspectorCharacterModel = model;
                    overlay.Start();
                }
            }
        }

        private void FixedUpdate() {
            if (!body || !body.HasBuff(Buffs.timeStopDebuff)) {
                Destroy(this);
                return;
            }

            for (int i = 0; i < animators.Count; i++) {
                // Zeroed again every step so any speed set elsewhere in between is overridden.
                if (animators[i]) animators[i].speed = 0f;
            }

            if (body.hasEffectiveAuthority) {
                if (body.characterMotor) {
                    body.characterMotor.velocity = Vector3.zero;
                } else if (rigidBody && !rigidBody.isKinematic) {
                    rigidBody.velocity = Vector3.zero;
                    rigidBody.angularVelocity = Vector3.zero;
                }
            }
        }

        private void OnDestroy() {
            for (int i = 0; i < animators.Count; i++) {
                // A saved speed of zero or less comes back as 1, e.g. an animator already paused
                // at 0 before the freeze resumes at normal speed.
                if (animators[i]) animators[i].speed = savedSpeeds[i] > 0f ? savedSpeeds[i] : 1f;
            }
            if (overlay != null) {
                overlay.Destroy();
                overlay = null;
            }
        }
    }
}
