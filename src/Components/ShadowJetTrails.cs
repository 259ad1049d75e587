/*
 * Attaches short flame trails to Shadow's shoes that emit only while he is alive, sprinting on the
 * ground faster than 3 m/s and not in super form. Start finds the skinned renderer that uses
 * ShadowModel.mesh, turns mesh-space hole positions into each foot and toe bone's space through
 * the bindposes, and creates one TrailRenderer per hole, all sharing a static material. It then
 * switches emission off. LateUpdate decides each frame whether the trails emit.
 */
using System.Collections.Generic;
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    // Flame streaks from the shoes while Shadow sprints on the ground.
    public class ShadowJetTrails : MonoBehaviour
    {
        // Positions in mesh space at the bind pose, converted into each foot bone's space.
        static readonly Vector3[] heelHoles = new Vector3[]
        {
            new Vector3(0.148f, 0.016f, -0.089f),
            new Vector3(0.148f, 0.016f, -0.014f),
        };
        /// <summary>
        /// With the two heel holes this gives five trails per foot, ten in all when all four bones
        /// are found.
        /// </summary>
        static readonly Vector3[] toeHoles = new Vector3[]
        {
            new Vector3(0.148f, 0.016f, 0.158f),
            new Vector3(0.148f, 0.016f, 0.225f),
            new Vector3(0.148f, 0.034f, 0.301f),
        };

        /// <summary>
        /// One material is shared by every instance and every trail.
        /// </summary>
        static Material trailMaterial;
        List<TrailRenderer> trails = new List<TrailRenderer>();
        CharacterModel characterModel;
        HedgehogUtils.Forms.FormComponent formComponent;
        /// <summary>
        /// Starts true so the SetEmitting(false) call at the end of Start is not skipped by its
        /// equality check.
        /// </summary>
        bool emitting = true;

        void Start()
        {
            characterModel = GetComponentInParent<CharacterModel>();

            SkinnedMeshRenderer smr = null;
            foreach (SkinnedMeshRenderer candidate in GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (candidate.sharedMesh == ShadowModel.mesh) { smr = candidate; break; }
            // Disables the component, so LateUpdate never runs without trails.
            if (!smr || !smr.sharedMesh) { enabled = false; return; }  // never attach loose holes at the model root

            Matrix4x4[] binds = smr.sharedMesh.bindposes;
            Transform[] rigBones = smr.bones;
            AddHoles(rigBones, binds, "Foot_R", heelHoles, 1f);
            AddHoles(rigBones, binds, "Toe_R", toeHoles, 1f);
            AddHoles(rigBones, binds, "Foot_L", heelHoles, -1f);
            AddHoles(rigBones, binds, "Toe_L", toeHoles, -1f);
            SetEmitting(false);
        }

        /// <summary>
        /// Searches only indices valid in both arrays. A missing bone adds no trails for that bone.
        /// </summary>
        void AddHoles(Transform[] bones, Matrix4x4[] bindposes, string boneName, Vector3[] holes, float side)
        {
            int boneIndex = -1;
            for (int i = 0; i < bones.Length && i < bindposes.Length; i++) if (bones[i] && bones[i].name == boneName) { boneIndex = i; break; }
            if (boneIndex < 0) return;
            for (int n = 0; n < holes.Length; n++)
            {
                Vector3 h = holes[n];
                // Example: the first heel hole on the left foot (side -1) becomes (-0.148, 0.006,
                // -0.089).
                Vector3 local = new Vector3(h.x * side, h.y - 0.01f, h.z);  // mirrored for the left foot, slightly lowered
                GameObject holder = new GameObject("ShadowJetTrail");
                holder.transform.SetParent(bones[boneIndex], false);
                // A bindpose maps mesh space into that bone's space, so each trail follows its
                // bone as the foot animates.
                holder.transform.localPosition = bindposes[boneIndex].MultiplyPoint3x4(local);

                TrailRenderer trail = holder.AddComponent<TrailRenderer>();
                trail.time = 0.09f;        // short streak rather than a long tail
                trail.minVertexDistance = 0.02f;
                trail.widthMultiplier = 1f;
                // The trail starts 0.09 wide at the shoe and tapers to nothing at its tail.
                trail.widthCurve = new AnimationCurve(new Keyframe(0f, 0.09f), new Keyframe(1f, 0f));
                Gradient gradient = new Gradient();
                gradient.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(new Color(1f, 0.95f, 0.65f), 0f), new GradientColorKey(new Color(1f, 0.55f, 0.08f), 0.3f), new GradientColorKey(new Color(0.95f, 0.18f, 0.02f), 1f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.4f), new GradientAlphaKey(0f, 1f) });
                trail.colorGradient = gradient;
                trail.material = GetMaterial();
                trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                trail.receiveShadows = false;
                trail.numCapVertices = 2;
                trails.Add(trail);
            }
        }

        static Material GetMaterial()
        {
            if (!trailMaterial)
            {
                // Copies the authored matTrail1 from the asset bundle when it exists, otherwise
                // uses a Sprites/Default material.
                Material authored = Assets.mainAssetBundle ? Assets.mainAssetBundle.LoadAsset<Material>("matTrail1") : null;
                trailMaterial = authored ? new Material(authored) : new Material(Shader.Find("Sprites/Default"));
                trailMaterial.name = "matShadowJetTrail";
                trailMaterial.SetColor("_Color", new Color(2f, 1.6f, 1.2f, 1f));  // boosted so it reads as glowing flame
                if (trailMaterial.HasProperty("_SrcBlend")) trailMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                // Source alpha over a One destination blend adds the trail's colour to what is
                // behind it.
                if (trailMaterial.HasProperty("_DstBlend")) trailMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);  // additive
                if (trailMaterial.HasProperty("_ZWrite")) trailMaterial.SetInt("_ZWrite", 0);
                // 3100 draws after Unity's default transparent queue of 3000.
                trailMaterial.renderQueue = 3100;
            }
            return trailMaterial;
        }

        void SetEmitting(bool on)
        {
            // Skips the loop when nothing changes, since LateUpdate calls this every frame.
            if (on == emitting) return;
            emitting = on;
            foreach (TrailRenderer trail in trails) if (trail) trail.emitting = on;
        }

        void LateUpdate()
        {
            CharacterBody body = characterModel ? characterModel.body : null;
            // Cached once the body is known.
            if (body && !formComponent) formComponent = body.GetComponent<HedgehogUtils.Forms.FormComponent>();
            bool superForm = formComponent && formComponent.activeForm == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
            bool cruising = false;
            // Each condition must hold, so dying, taking off, stopping the sprint or entering
            // super form cuts emission on the next frame.
            if (body && !superForm && body.healthComponent && body.healthComponent.alive && body.isSprinting && body.characterMotor && body.characterMotor.isGrounded)
            {
                Vector3 flatVelocity = body.characterMotor.velocity;
                flatVelocity.y = 0f;
                cruising = flatVelocity.sqrMagnitude > 9f;  // faster than 3 m/s on the ground
            }
            SetEmitting(cruising);
        }
    }
}
