using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    /// <summary>
    /// A ring of five floating guns around the body that aim, fire, recoil, and can gather into the
    /// bazooka at index 3.
    /// </summary>
    public class ChaosArsenalVisual : MonoBehaviour {
        /// <summary>
        /// Delay between each gun appearing; gun 4 shows up after 4 × 0.07 = 0.28 s.
        /// </summary>
        public const float summonStagger = 0.07f;
        const float popTime = 0.3f;

        //Each gun's resting offset from your body
        static readonly Vector3[] slots = {
            new Vector3(-1.7f, 1.6f, -0.7f),
            new Vector3( 1.7f, 1.6f, -0.7f),
            new Vector3(-2.9f, 2.6f, -1.3f),
            new Vector3( 2.9f, 2.6f, -1.3f),
            new Vector3( 0f,   4.4f, -1.2f),
        };
        /// <summary>
        /// Base scale for each slot, multiplied by the hand gun's scale; indexed in step with the
        /// slots.
        /// </summary>
        static readonly float[] sizes = { 2.8f, 2.1f, 2f, 2f, 1.7f };

        CharacterBody body;
        Vector3 aimDirection = Vector3.forward;
        Vector3 aimPoint;
        FloatingGun[] guns;
        float age;
        float gatherStart = -1f;
        float gatherDuration = 0.35f;
        float bazookaBoost;
        /// <summary>
        /// One entry per gun index, so it must match the slot count of 5.
        /// </summary>
        HurtBox[] targets = new HurtBox[5];

        public static ChaosArsenalVisual Create(CharacterBody body, Transform modelTransform) {
            ShadowGunVisual gun = ShadowGunVisual.Get(modelTransform);
            // Returns null when there is no body or no hand gun, so callers must check the result.
            if (!body || !gun) return null;

            //Each arsenal gun is rendered in the orange Super Shadow overlay
            Material mat = gun.GunMaterial();
            Material summonMat = HedgehogUtils.Assets.superFormOverlay;
            // Clamped so a very small or very large hand scale still gives visible guns.
            float size = Mathf.Clamp(gun.HandScale, 0.25f, 4f);

            GameObject obj = new GameObject("ShadowChaosArsenal");
            ChaosArsenalVisual visual = obj.AddComponent<ChaosArsenalVisual>();
            visual.body = body;
            visual.aimDirection = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            // Default aim point is 60 units ahead until SetAim is called.
            visual.aimPoint = body.corePosition + visual.aimDirection * 60f;

            visual.guns = new FloatingGun[5];
            for (int i = 0; i < 5; i++) {
                Mesh mesh = ShadowGunVisual.GunMesh(i);
                // A missing mesh leaves a null entry; every loop over the guns skips null.
                if (!mesh) continue;

                FloatingGun g = new FloatingGun() {
                    index = i,
                    slot = slots[i],
                    size = sizes[i] * size,
                    spawnTime = i * summonStagger,
                    aimDirection = visual.aimDirection,
                };

                //pivot holds at the slot and aims; its scale is the size pop
                g.pivot = new GameObject("Gun" + i).transform;
                g.pivot.SetParent(obj.transform, false);
                g.pivot.position = visual.SlotPosition(g);
                // Zero scale marks a gun that has not been summoned yet; Update spawns the flash
                // on that condition.
                g.pivot.localScale = Vector3.zero;

                //Model sits underneath the pivot, centered on the mesh bounds
                GameObject model = new GameObject("Model");
                model.transform.SetParent(g.pivot, false);
                model.transform.localPosition = -mesh.bounds.center;
                model.AddComponent<MeshFilter>().sharedMesh = mesh;

                //Each floating gun draws the orange Super Shadow overlay on top of its grey mesh,
                //starting invisible
                MeshRenderer renderer = model.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = summonMat
                    ? new Material[] { mat, summonMat }
                    : new Material[] { mat };
                //The floating guns cast no shadows
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                //The chaos barrel glow rides on the floating guns too
                Modules.ChaosBulletVisuals.CreateHeldAura(model.transform, mesh);

                g.model = model.transform;

                //Rotation taking the barrel direction onto the mesh
                Vector3 barrel = ShadowGunVisual.MuzzleLocal(i) - ShadowGunVisual.EjectLocal(i);
                // Falls back to the mesh centre when muzzle and eject points coincide, which would
                // give no direction.
                if (barrel.sqrMagnitude < 0.0001f) barrel = ShadowGunVisual.MuzzleLocal(i) - mesh.bounds.center;
                g.meshToAim = Quaternion.Inverse(
                    Quaternion.LookRotation(barrel.normalized, Vector3.forward));

                visual.guns[i] = g;
            }
            return visual;
        }

        //Horizontal basis from the aim direction, so slots stay in view
        void Basis(out Vector3 right, out Vector3 up, out Vector3 forward) {
            up = Vector3.up;
            // Flattened, so looking up or down does not tilt the ring; when aiming straight up it
            // falls back to the body's facing.
            forward = Vector3.ProjectOnPlane(aimDirection, Vector3.up);
            if (forward.sqrMagnitude < 0.001f) {
                forward = body ? body.transform.forward : Vector3.forward;
            }
            forward.Normalize();
            right = Vector3.Cross(up, forward);
        }

        Vector3 SlotPosition(FloatingGun gun) {
            Basis(out Vector3 right, out Vector3 up, out Vector3 forward);
            Vector3 anchor = body ? body.corePosition : transform.position;
            // Each gun gets a phase offset of 1.3 rad, so the bobbing is out of step from gun to
            // gun.
            float bob = Mathf.Sin(age * 3f + gun.index * 1.3f) * 0.15f;
            return anchor + right * gun.slot.x + up * (gun.slot.y + bob) + forward * gun.slot.z;
        }

        //Where a gun aims: the target it was handed, else the spot you are aiming at
        Vector3 AimTarget(FloatingGun gun) {
            HurtBox t = targets[gun.index];
            // The bazooka always aims at the aim point and ignores any target it is handed.
            if (gun.index != Modules.Guns.Bazooka && t) return t.transform.position;
            return aimPoint;
        }

        //---Public API

        public void SetAim(Vector3 point, Vector3 direction) {
            aimPoint = point;
            aimDirection = direction;
        }

        public void SetTarget(int gun, HurtBox target) {
            // No bounds check; the index must be 0 to 4.
            targets[gun] = target;
        }

        //Barrel tip and firing direction, for where shots spawn and the muzzle flashes at
        public bool GetMuzzle(int gun, out Vector3 position, out Vector3 direction) {
            position = Vector3.zero;
            direction = aimDirection;

            FloatingGun g = guns != null && gun >= 0 && gun < guns.Length ? guns[gun] : null;
            // Returns false for an index out of range, a missing mesh, or a dissolved gun; the
            // outputs then fall back to zero and the arsenal aim.
            if (g == null || g.gone || !g.model) return false;

            position = g.model.TransformPoint(ShadowGunVisual.MuzzleLocal(gun));
            direction = g.aimDirection;
            return true;
        }

        public void Kick(int gun, float strength) {
            if (guns != null && gun >= 0 && gun < guns.Length && guns[gun] != null)
                guns[gun].kick = Mathf.Max(guns[gun].kick, strength);
        }

        //Cross Bazooka start, the other guns fly in and vanish; the bazooka grows as they arrive
        public void Gather(float duration) {
            gatherStart = age;
            // Floored at 0.05 s to avoid dividing by zero in the gather progress.
            gatherDuration = Mathf.Max(0.05f, duration);
        }

        //Called when the arsenal is gone: the remaining guns dissolve away, then the arsenal goes
        public void DissolveAll() {
            if (guns == null) return;
            for (int i = 0; i < guns.Length; i++) Dissolve(guns[i]);
            // The short delay lets the dissolve effects spawn before the root is destroyed.
            Destroy(gameObject, 0.05f);
        }

        void Dissolve(FloatingGun gun) {
            if (gun == null || gun.gone) return;
            gun.gone = true;
            if (gun.model)
                Modules.ChaosBulletVisuals.SpawnDissolve(ShadowGunVisual.GunMesh(gun.index), gun.model, Modules.Guns.superDissolveFlash);
            if (gun.pivot) gun.pivot.gameObject.SetActive(false);
        }

        void Update() {
            if (!body) {
                Destroy(gameObject);
                return;
            }

            age += Time.deltaTime;
            float dt = Time.deltaTime;

            FloatingGun bazooka = guns[Modules.Guns.Bazooka];
            foreach (FloatingGun g in guns) {
                if (g == null || g.gone || !g.pivot) continue;

                float t = age - g.spawnTime;
                if (t < 0f) continue;

                //Summoned with the orange super-form flash
                if (g.pivot.localScale == Vector3.zero && Modules.Guns.superDissolveFlash) {
                    EffectManager.SpawnEffect(Modules.Guns.superDissolveFlash, new EffectData {
                        origin = g.pivot.position
                    }, false);
                }

                //Size pops in: overshoots, then settles
                float pop = t < popTime
                    ? Mathf.Sin(Mathf.Clamp01(t / popTime) * Mathf.PI * 0.75f) / Mathf.Sin(Mathf.PI * 0.75f)
                    : 1f;
                float scale = g.size * Mathf.Max(0.01f, pop);

                Vector3 rest = SlotPosition(g);

                //Cross Bazooka start, this gun flies into the bazooka slot, shrinking as it goes
                if (gatherStart >= 0f && g.index != Modules.Guns.Bazooka && bazooka != null && bazooka.pivot) {
                    float p = Mathf.Clamp01((age - gatherStart) / gatherDuration);
                    float eased = p * p; //accelerates as it is pulled in
                    rest = Vector3.Lerp(rest, bazooka.pivot.position, eased);
                    scale *= 1f - eased;

                    if (p >= 1f) {
                        g.gone = true;
                        g.pivot.gameObject.SetActive(false);
                        // Each absorbed gun adds 12%; with all four absorbed the bazooka is 1.48×
                        // its size.
                        bazookaBoost += 0.12f;
                        continue;
                    }
                }

                //Guns joining the bazooka make it bigger
                if (g.index == Modules.Guns.Bazooka) scale *= 1f + bazookaBoost;

                //Chase: ease toward the target spot so the guns follow on a lag
                float follow = 1f - Mathf.Exp(-14f * dt);
                // Snaps to the slot on the first frames so a new gun does not slide in from where
                // it was created.
                g.pivot.position = Vector3.Lerp(g.pivot.position, rest, t < dt * 2f ? 1f : follow);

                //Aim at whoever it was handed, else the aim point, chases too
                Vector3 to = AimTarget(g) - g.pivot.position;
                if (to.sqrMagnitude > 0.01f)
                    g.aimDirection = Vector3.Slerp(g.aimDirection, to.normalized,
                        1f - Mathf.Exp(-20f * dt)).normalized;

                Quaternion look = Util.QuaternionSafeLookRotation(g.aimDirection, Vector3.up);

                //Firing kick, tilting the barrel up and pushing the gun back, decaying after each pull
                g.kick = Mathf.MoveTowards(g.kick, 0f, dt * 6f);
                look *= Quaternion.Euler(-25f * g.kick, 0f, 0f);

                // meshToAim is applied last so the mesh's barrel lines up with the aim rotation.
                g.pivot.rotation = look * g.meshToAim;
                g.pivot.position -= g.aimDirection * (0.5f * g.kick * g.size);
                g.pivot.localScale = Vector3.one * scale;
            }
        }

        class FloatingGun {
            public int index;
            public Transform pivot;
            public Transform model;
            public Quaternion meshToAim;
            public Vector3 slot;
            public float size;
            public float spawnTime;
            public float kick;
            public Vector3 aimDirection;
            public bool gone;
        }
    }
}
