using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    // Aims Shadow's left arm at the crosshair while he is holding a gun, closes his hand
    // around it and plays the throw when the gun is tossed away.
    //
    // Everything here runs in LateUpdate, after the Animator has written the bones for the
    // frame; Update puts the animated rotations back before the next animation pass.

    [DefaultExecutionOrder(1000)]
    public class ShadowGunAim : MonoBehaviour {

        private static readonly float[] tossKeyTimes = { 0f, 0.35f, 0.55f, 0.78f, 1f };
        private static readonly Vector3[] tossKeyDirs = {
            new Vector3(-0.25f, -0.9f, 0.35f),
            new Vector3(0.5f, 0.05f, 0.85f),
            new Vector3(-0.7f, 0.6f, -0.4f),
            new Vector3(-0.55f, -0.45f, -0.7f),
            new Vector3(-0.3f, -0.92f, -0.2f)
        };

        public Vector3 muzzleLocal = new Vector3(-0.5f, 0f, 0.2f);
        // Eased in quickly and back out slower, so the arm doesn't snap when the gun comes out.
        private const float blendInTime = 0.12f;
        private const float blendOutTime = 0.2f;
        // Past this angle from facing the arm stops turning, so you can't see it clip through the body.
        private const float maxAngleFromForward = 110f;
        // How long the arm stays raised after the last shot.
        public const float aimHoldTime = 1.5f;

        public ShadowGunVisual visual;

        private const float tossDuration = 0.5f;
        private const float tossReleaseAt = 0.55f;
        private bool tossing;
        private bool tossReleased;
        private float tossTime;
        private Vector3 lastHandPos;
        private Vector3 handVelocity;

        // Space the throw directions are defined in (the SkinnedMeshRenderer's transform).
        private Transform bindSpace;
        private Transform upperArm, foreArm, hand;
        // Rest local rotations derived from the bind pose.
        private Quaternion restForeLocal, restHandLocal;

        private CharacterBody body;
        private ShadowGunController controller;
        private float weight;
        private bool modified;
        private Quaternion savedUpper, savedFore, savedHand;

        // Closing the left hand's fingers around the gun.
        private const float fistBlendTime = 0.08f;
        private Transform[] fingers;
        private Quaternion[] fingerFist;
        private Quaternion[] savedFingers;
        private float fistWeight;
        private bool fingersModified;

        public static ShadowGunAim Setup(Transform model, SkinnedMeshRenderer smr) {
            ShadowGunAim aim = model.GetComponent<ShadowGunAim>();
            if (aim)
                return aim;
            if (!smr || smr.bones == null || !smr.sharedMesh)
                return null;

            Transform[] bones = smr.bones;
            Matrix4x4[] binds = smr.sharedMesh.bindposes;
            // Bones are looked up by name; if any of the three is missing, or the bind poses don't
            // line up with the bones, no component is added.
            int upperIndex = System.Array.FindIndex(bones, b => b && b.name == "UpperArm_L");
            int foreIndex = System.Array.FindIndex(bones, b => b && b.name == "ForeArm_L");
            int handIndex = System.Array.FindIndex(bones, b => b && b.name == "Hand_L");
            if (upperIndex < 0 || foreIndex < 0 || handIndex < 0 || binds.Length != bones.Length) {
                Log.Error("[Shadow] gun aim: arm bones not found");
                return null;
            }

            aim = model.gameObject.AddComponent<ShadowGunAim>();
            aim.upperArm = bones[upperIndex];
            aim.foreArm = bones[foreIndex];
            aim.hand = bones[handIndex];
            // The inverse bind pose gives each bone's world rotation at rest; the relative
            // rotations below are the rest local rotations of the elbow and wrist.
            Quaternion upperBind = binds[upperIndex].inverse.rotation;
            Quaternion foreBind = binds[foreIndex].inverse.rotation;
            Quaternion handBind = binds[handIndex].inverse.rotation;
            aim.restForeLocal = Quaternion.Inverse(upperBind) * foreBind;
            aim.restHandLocal = Quaternion.Inverse(foreBind) * handBind;
            aim.bindSpace = smr.transform;

            // The finger bones of the fist pose that exist on this model.
            List<Transform> fingerBones = new List<Transform>();
            List<Quaternion> fingerPoses = new List<Quaternion>();
            // Fingers absent from this model are skipped, keeping fingers and fingerFist the same
            // length and index-aligned.
            foreach (var finger in fistPose) {
                Transform bone = System.Array.Find(bones, b => b && b.name == finger.Key);
                if (bone) { fingerBones.Add(bone); fingerPoses.Add(finger.Value); }
            }
            aim.fingers = fingerBones.ToArray();
            aim.fingerFist = fingerPoses.ToArray();
            aim.savedFingers = new Quaternion[aim.fingers.Length];

            CharacterModel charModel = model.GetComponent<CharacterModel>();
            // Falls back to a parent body when the model has no CharacterModel.
            aim.body = charModel ? charModel.body : model.GetComponentInParent<CharacterBody>();
            return aim;
        }

        private void Update() {
            // Put the bones back before the Animator writes - otherwise the next frame's
            // animation blends on top of our last result and the arm creeps up.
            if (modified) {
                upperArm.localRotation = savedUpper;
                foreArm.localRotation = savedFore;
                hand.localRotation = savedHand;
                modified = false;
            }
            if (fingersModified) {
                for (int i = 0; i < fingers.Length; i++)
                    fingers[i].localRotation = savedFingers[i];
                fingersModified = false;
            }
        }

        // Starts the throw: the arm winds up and swings through the keyed directions, and the
        // gun is released partway through. Returns false if the arm or the gun visual is missing.
        public bool PlayToss() {
            if (!upperArm || !foreArm || !hand || !visual)
                return false;
            tossing = true;
            tossReleased = false;
            tossTime = 0f;
            lastHandPos = hand.position;
            handVelocity = Vector3.zero;
            return true;
        }

        // Ease in and out, so the arm accelerates and brakes rather than moving linearly.
        private static float Smooth(float x) {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        private Vector3 TossDirection(float t) {
            // Slerp between the keyed directions in bind space, so the arm travels an arc
            // instead of a straight chord, then convert the result to world space.
            int pair = 0;
            // Stops at the last pair, so a t past the final key time still lands between the last
            // two keys.
            while (pair < tossKeyTimes.Length - 2 && t > tossKeyTimes[pair + 1])
                pair++;

            // Example: t = 0.45 lies between keys 0.35 and 0.55, giving 0.5 before easing.
            float local = Smooth(Mathf.InverseLerp(tossKeyTimes[pair], tossKeyTimes[pair + 1], t));
            Vector3 bindFrom = tossKeyDirs[pair].normalized;
            Vector3 bindTo = tossKeyDirs[pair + 1].normalized;
            Vector3 bindDir = Vector3.Slerp(bindFrom, bindTo, local);
            Vector3 worldDir = bindSpace
                ? bindSpace.TransformDirection(bindDir)
                : transform.TransformDirection(bindDir);
            return worldDir.normalized;
        }

        private void UpdateToss() {
            tossTime += Time.deltaTime;
            float progress = Mathf.Clamp01(tossTime / tossDuration);
            // Quick in, held through the swing, then blended back out to the animation near the
            // end so the transition after the toss doesn't visibly snap when it's over.
            float blend = Smooth(progress / 0.15f) * (1f - Smooth((progress - 0.8f) / blendOutTime));

            // Saved every frame so Update can restore the animated pose before the Animator runs
            // again.
            savedUpper = upperArm.localRotation;
            savedFore = foreArm.localRotation;
            savedHand = hand.localRotation;
            modified = true;

            Quaternion orig = upperArm.rotation;
            // Keeps 30% of the animated elbow bend so the arm isn't fully straight during the
            // swing.
            foreArm.localRotation = Quaternion.Slerp(restForeLocal, savedFore, 0.3f);
            hand.localRotation = restHandLocal;

            Vector3 shoulder = upperArm.position;
            Vector3 dir = TossDirection(progress);
            // Turns the shoulder so the shoulder-to-hand line points along the keyed direction.
            Quaternion tossRotation = Quaternion.FromToRotation(hand.position - shoulder, dir)
                * upperArm.rotation;
            upperArm.rotation = Quaternion.Slerp(orig, tossRotation, blend);

            // At full strength (mid-toss) the elbow and wrist keep the reduced bend written above.
            if (blend < 0.999f) {
                foreArm.localRotation = Quaternion.Slerp(savedFore, foreArm.localRotation, blend);
                hand.localRotation = Quaternion.Slerp(savedHand, hand.localRotation, blend);
            }

            // Skipped on a zero-length frame to avoid dividing by zero; averaging with the
            // previous value smooths out jitter.
            if (Time.deltaTime > 0f)
                handVelocity = Vector3.Lerp(handVelocity,
                    (hand.position - lastHandPos) / Time.deltaTime, 0.5f);
            lastHandPos = hand.position;

            // The release happens once per toss, the first frame progress reaches the release
            // point.
            if (!tossReleased && progress >= tossReleaseAt) {
                tossReleased = true;
                Vector3 up = Vector3.up;
                Vector3 back = -transform.forward;
                Vector3 left = -transform.right;
                // Floored at 0.5 so a very small model still throws the gun a visible distance.
                float scale = Mathf.Max(0.5f, hand.lossyScale.x);
                // Throw the gun up and back with a small sideways component, plus some of the
                // hand's and the body's velocity.
                Vector3 launch = (up * 6.5f + back * 6f + left * 3f) * scale
                    + Vector3.ClampMagnitude(handVelocity, 6f) * 0.35f;
                if (body && body.characterMotor)
                    launch += body.characterMotor.velocity * 0.6f;
                // Spin it around the model's right axis, with a little randomness.
                Vector3 spin = transform.right * -14f + Random.insideUnitSphere * 3f;
                if (visual)
                    visual.ReleaseToss(launch, spin);
            }

            // The toss runs through the frame that reaches full progress, then aiming takes over
            // again.
            if (progress >= 1f)
                tossing = false;
        }

        // Local rotations of the left-hand finger bones in the fist pose.
        private static readonly Dictionary<string, Quaternion> fistPose = new Dictionary<string, Quaternion>
        {
            { "Thumb1_L", new Quaternion( 0.27071f,  0.40784f,  0.20314f,  0.84801f) },
            { "Thumb2_L", new Quaternion(-0.01944f, -0.30710f,  0.30380f,  0.90168f) },
            { "Thumb3_L", new Quaternion( 0.02408f,  0.41803f, -0.41493f, -0.80778f) },
            { "Index1_L", new Quaternion( 0.03818f,  0.08500f,  0.34244f,  0.93491f) },
            { "Index2_L", new Quaternion(-0.00103f, -0.00246f, -0.62269f, -0.78246f) },
            { "Index3_L", new Quaternion(-0.02861f,  0.01250f,  0.81864f,  0.57345f) },
            { "Middle1_L", new Quaternion(-0.09020f, -0.04293f,  0.45243f,  0.88619f) },
            { "Middle2_L", new Quaternion(-0.00034f,  0.00052f, -0.80386f, -0.59482f) },
            { "Middle3_L", new Quaternion(-0.00010f, -0.00447f,  0.74369f,  0.66851f) },
            { "Ring1_L",   new Quaternion(-0.19312f, -0.16098f,  0.52638f,  0.81223f) },
            { "Ring2_L",   new Quaternion( 0.00143f, -0.00061f, -0.68205f, -0.73130f) },
            { "Ring3_L",   new Quaternion( 0.03966f, -0.03408f,  0.72655f,  0.68512f) },
            { "Pinky1_L",  new Quaternion(-0.23093f, -0.20690f,  0.53630f,  0.78501f) },
            { "Pinky2_L",  new Quaternion( 0.00320f,  0.00032f, -0.55931f, -0.82895f) },
            { "Pinky3_L",  new Quaternion( 0.02601f, -0.00856f,  0.80284f,  0.59557f) }
        };

        private void ApplyFist(bool holdingGun) {
            // Moves by at most the frame's share of fistBlendTime, so a full close or open takes
            // 0.08 s.
            fistWeight = Mathf.MoveTowards(fistWeight, holdingGun ? 1f : 0f,
                Time.deltaTime / fistBlendTime);
            // Below this weight nothing is written, so fingersModified stays false and Update has
            // nothing to restore.
            if (fistWeight <= 0.001f || fingers == null)
                return;
            for (int i = 0; i < fingers.Length; i++) {
                // Saved before blending so Update can put the animated pose back.
                savedFingers[i] = fingers[i].localRotation;
                fingers[i].localRotation =
                    Quaternion.Slerp(savedFingers[i], fingerFist[i], fistWeight);
            }
            fingersModified = true;
        }

        private void LateUpdate() {
            if (!upperArm || !foreArm || !hand)
                return;

            // The aim component can exist before the gun controller does (Setup runs
            // at body attach; the controller may be added later).
            if (!controller && body)
                controller = body.GetComponent<ShadowGunController>();
            bool alive = body && body.healthComponent && body.healthComponent.alive;
            // A dead body drops the gun pose even if heldGun is still set.
            bool holdingGun = controller && controller.heldGun >= 0 && alive;

            // Keep the hand closed while a gun is held and during a throw until the gun is released.
            ApplyFist(holdingGun || (tossing && !tossReleased));

            if (tossing) {
                // The throw overrides the aim entirely.
                weight = 0f;
                UpdateToss();
                return;
            }

            bool pulling = holdingGun && Time.time - controller.lastShotTime < aimHoldTime;
            // Eases in while a shot was fired recently, out otherwise.
            weight = Mathf.MoveTowards(weight, pulling ? 1f : 0f,
                Time.deltaTime / (pulling ? blendInTime : blendOutTime));
            if (weight <= 0.001f)
                return;

            InputBankTest input = body ? body.inputBank : null;
            if (!input)
                return;

            savedUpper = upperArm.localRotation;
            savedFore = foreArm.localRotation;
            savedHand = hand.localRotation;
            modified = true;
            Quaternion orig = upperArm.rotation;

            // Back to bind-pose elbow/wrist so the hand position to match doesn't drift
            // with whatever the animation left them at.
            foreArm.localRotation = restForeLocal;
            hand.localRotation = restHandLocal;

            Ray aimRay = input.GetAimRay();
            // With no world hit within 1000 units, the arm aims at a point 200 units along the
            // ray.
            Vector3 aimPoint = aimRay.GetPoint(200f);
            if (Physics.Raycast(new Ray(aimRay.origin, aimRay.direction), out RaycastHit hit, 1000f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                aimPoint = hit.point;

            Vector3 muzzlePos = hand.TransformPoint(muzzleLocal);
            Vector3 shoulder = upperArm.position;
            Vector3 toTarget = aimPoint - shoulder;
            // Guards the normalize below when the target sits almost on the shoulder.
            if (toTarget.sqrMagnitude < 0.01f)
                toTarget = aimRay.direction;
            toTarget.Normalize();

            Vector3 forward = transform.forward;
            float angle = Vector3.Angle(forward, toTarget);
            // Example: a target 150 degrees off is pulled to 110 by slerping 110/150 of the way
            // from forward.
            if (angle > maxAngleFromForward)
                toTarget = Vector3.Slerp(forward, toTarget, maxAngleFromForward / angle).normalized;

            // Aims using the muzzle point rather than the hand, so the barrel, not the wrist,
            // points at the target.
            Quaternion aimed = Quaternion.FromToRotation(muzzlePos - shoulder, toTarget) * upperArm.rotation;
            upperArm.rotation = aimed;

            // Roll the arm around the aim line so the hand's forward lines up with world up.
            Vector3 handForward = Vector3.ProjectOnPlane(hand.TransformDirection(Vector3.forward), toTarget);
            Vector3 referenceUp = Vector3.ProjectOnPlane(Vector3.up, toTarget);
            // Skipped when the aim line is nearly vertical, where the projections vanish and the
            // twist is undefined.
            if (handForward.sqrMagnitude > 1e-6f && referenceUp.sqrMagnitude > 1e-6f) {
                float twist = Vector3.SignedAngle(handForward, referenceUp, toTarget);
                aimed = Quaternion.AngleAxis(twist, toTarget) * aimed;
                upperArm.rotation = aimed;
            }

            // At full strength the aim is exact; below it the arm blends from the animation.
            if (weight < 0.999f) {
                // Smoothstep of the weight, matching Smooth, so the blend speeds up and slows
                // down.
                float eased = weight * weight * (3f - 2f * weight);
                upperArm.rotation = Quaternion.Slerp(orig, aimed, eased);
                foreArm.localRotation = Quaternion.Slerp(savedFore, restForeLocal, eased);
                hand.localRotation = Quaternion.Slerp(savedHand, restHandLocal, eased);
            }
        }
    }
}
