/*
 * Adds a glowing aura to a character model: flames emitted from the body's skinned mesh, a soft
 * halo on a torso bone, and three short spark lines redrawn at random moments just outside the
 * mesh bounds. Create attaches the component and Build constructs all three, or the component is
 * removed and null returned. Update hides everything while the model is invisible and animates the
 * sparks. Only the sparks sit under the root object, so OnDestroy removes the flames and halo
 * separately.
 */
using System.Collections.Generic;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    public class UninhibitedAura : MonoBehaviour {
        private RoR2.CharacterModel characterModel;
        private SkinnedMeshRenderer bodyRenderer;
        private GameObject root;
        private LineRenderer[] arcs;
        /// <summary>
        /// Per-spark arrays indexed like arcs: seconds until the next redraw, and the Time.time
        /// after which the spark is hidden.
        /// </summary>
        private float[] arcTimers;
        private float[] arcVisibleUntil;
        private readonly List<Vector3> points = new List<Vector3>();
        /// <summary>
        /// Static caches filled by Bright on first use and shared by every aura instance.
        /// </summary>
        private static Material brightGlow;
        private static Material brightBeam;
        private Transform haloCenter;
        private ParticleSystem[] auraSystems;

        public static UninhibitedAura Create(Transform modelTransform) {
            // Returns null without adding anything when the model is missing or ChaosBulletVisuals
            // is not ready.
            if (!modelTransform || !ChaosBulletVisuals.Ready) return null;
            UninhibitedAura aura = modelTransform.gameObject.AddComponent<UninhibitedAura>();
            // On failure the component is removed again, so a returned aura has its renderer and
            // all three parts.
            if (!aura.Build()) {
                Destroy(aura);
                return null;
            }
            return aura;
        }

        private bool Build() {
            characterModel = GetComponent<RoR2.CharacterModel>();

            // Prefer the renderer whose mesh has the same vertex count as the
            // character's own mesh; otherwise fall back to the first skinned renderer
            Mesh ourMesh = ShadowModel.mesh;
            foreach (SkinnedMeshRenderer candidate in GetComponentsInChildren<SkinnedMeshRenderer>()) {
                if (candidate.sharedMesh && ourMesh && candidate.sharedMesh.vertexCount == ourMesh.vertexCount) {
                    bodyRenderer = candidate;
                    break;
                }
            }
            if (!bodyRenderer) bodyRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            // Fails before any object is created, so the Destroy in Create leaves nothing behind.
            if (!bodyRenderer) return false;

            root = new GameObject("ShadowUninhibitedAura");
            root.transform.SetParent(transform, false);
            // Flames and halo are parented to the renderer and a bone rather than to root;
            // BuildArcs must come after root exists because the sparks are parented to it.
            BuildFlames();
            BuildHalo();
            BuildArcs();
            return true;
        }

        // Flames emitted from the body's mesh, pushed upward and stretched into trails
        private void BuildFlames() {
            GameObject go = new GameObject("Flames");
            go.transform.SetParent(bodyRenderer.transform, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared right after being added so the modules are configured before any
            // particles exist; Play at the end starts it.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            // World simulation leaves emitted particles behind as the body moves, which the trails
            // then stretch out.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.65f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 3.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.32f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.7f, 0.9f), new Color(1f, 0.82f, 0.35f, 0.85f));
            main.maxParticles = 400;

            ParticleSystem.EmissionModule emission = ps.emission;
            // At 65 per second and a lifetime of up to 0.65 s, about 42 particles are alive at
            // once, well under the 400 cap.
            emission.rateOverTime = 65f;

            ParticleSystem.ShapeModule sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
            sh.skinnedMeshRenderer = bodyRenderer;
            sh.meshShapeType = ParticleSystemMeshShapeType.Triangle;
            // Particles spawn on random triangles of the skinned mesh in its current pose, pushed
            // 0.02 along the surface normal.
            sh.normalOffset = 0.02f;

            ParticleSystem.LimitVelocityOverLifetimeModule limit = ps.limitVelocityOverLifetime;
            limit.enabled = true;
            limit.limit = 100f;
            // Speeds here stay far below the limit of 100, so only the drag of 4 acts, bleeding
            // off the launch speed while the upward force takes over.
            limit.drag = 4f;
            limit.multiplyDragByParticleSize = false;
            limit.multiplyDragByParticleVelocity = false;

            ParticleSystem.ForceOverLifetimeModule force = ps.forceOverLifetime;
            force.enabled = true;
            force.space = ParticleSystemSimulationSpace.World;
            force.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            force.y = new ParticleSystem.MinMaxCurve(14f, 19f);
            force.z = new ParticleSystem.MinMaxCurve(0f, 0f);

            ParticleSystem.NoiseModule noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.6f;
            noise.frequency = 2.5f;
            noise.scrollSpeed = 1.5f;
            noise.quality = ParticleSystemNoiseQuality.Medium;

            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            // Size starts at 0.8 of the start size, peaks at a quarter of the lifetime and shrinks
            // to zero at the end.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.8f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f)));

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient grad = new Gradient();
            // Colour runs from pale yellow through orange; alpha fades in to 0.9 by 12% of the
            // lifetime and back out to 0.
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(1f, 1f, 0.8f), 0f), new GradientColorKey(new Color(1f, 0.8f, 0.25f), 0.45f), new GradientColorKey(new Color(1f, 0.45f, 0.1f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.12f), new GradientAlphaKey(0f, 1f) }
            );
            col.color = new ParticleSystem.MinMaxGradient(grad);

            ParticleSystem.TrailModule trail = ps.trails;
            trail.enabled = true;
            trail.mode = ParticleSystemTrailMode.PerParticle;
            trail.ratio = 1f;
            trail.lifetime = new ParticleSystem.MinMaxCurve(0.5f);
            trail.minVertexDistance = 0.02f;
            trail.worldSpace = true;
            trail.dieWithParticles = true;
            trail.sizeAffectsWidth = true;
            trail.inheritParticleColor = true;
            trail.widthOverTrail = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0f), new Keyframe(0.45f, 0.75f), new Keyframe(1f, 1f)));
            Gradient trailGrad = new Gradient();
            trailGrad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(1f, 0.6f, 0.2f), 0f), new GradientColorKey(new Color(1f, 0.97f, 0.8f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.2f, 0f), new GradientAlphaKey(0.55f, 0.45f), new GradientAlphaKey(0.3f, 1f) }
            );
            trail.colorOverTrail = new ParticleSystem.MinMaxGradient(trailGrad);

            // The Yellow Chaos Spear's own materials, brightened
            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = Bright(ChaosSpearVisuals.yellowGlowMaterial);
            pr.trailMaterial = Bright(ChaosSpearVisuals.yellowBeamMaterial);
            // With render mode None the particles themselves are not drawn, so only their trails
            // are visible.
            pr.renderMode = ParticleSystemRenderMode.None;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
        }

        // Brightened copies of the shared Yellow Chaos Spear materials,
        // created once and shared across auras
        private static Material Bright(Material source) {
            // Sources are compared by reference, so only the two spear materials hit the caches.
            if (source == ChaosSpearVisuals.yellowGlowMaterial && brightGlow) return brightGlow;
            if (source == ChaosSpearVisuals.yellowBeamMaterial && brightBeam) return brightBeam;

            // A copy is made so the shared spear materials keep their own values; each property is
            // set only if the shader has it.
            Material m = new Material(source);
            if (m.HasProperty("_Boost")) m.SetFloat("_Boost", 4.5f);
            if (m.HasProperty("_AlphaBoost")) m.SetFloat("_AlphaBoost", 1f);
            // Any source other than the glow material is stored as the beam copy.
            if (source == ChaosSpearVisuals.yellowGlowMaterial) brightGlow = m; else brightBeam = m;
            return m;
        }

        // Torso bone for the halo, looked up by name, falling back to the root bone
        private Transform HaloCenter() {
            // Cached so BuildHalo, GetAuraSystems and OnDestroy all resolve the same bone and find
            // the Halo child under it.
            if (haloCenter) return haloCenter;
            // Names are the outer loop, so Spine1 wins over Spine and Hips wherever they sit in
            // the bones array.
            foreach (string name in new string[] { "Spine1", "Spine", "Hips" }) {
                foreach (Transform bone in bodyRenderer.bones) {
                    if (bone && bone.name == name) {
                        haloCenter = bone;
                        return haloCenter;
                    }
                }
            }
            haloCenter = bodyRenderer.rootBone ? bodyRenderer.rootBone : bodyRenderer.transform;
            return haloCenter;
        }

        // Soft halo around the torso
        private void BuildHalo() {
            GameObject go = new GameObject("Halo");
            Transform center = HaloCenter();
            go.transform.SetParent(center, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            // Local simulation with zero speed and the shape module off keeps each billboard
            // centred on the bone as it moves.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.startLifetime = 0.6f;
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(2.2f, 2.8f);
            main.startColor = new Color(1f, 0.78f, 0.25f, 0.3f);
            main.maxParticles = 10;

            ParticleSystem.EmissionModule em = ps.emission;
            // At 7 per second over 0.6 s about four billboards overlap, within the cap of 10.
            em.rateOverTime = 7f;

            ParticleSystem.ShapeModule sh = ps.shape;
            sh.enabled = false;

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            // White over the whole lifetime leaves the start colour as is; alpha peaks at 40% of
            // the lifetime.
            g.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.4f), new GradientAlphaKey(0f, 1f) }
            );
            col.color = new ParticleSystem.MinMaxGradient(g);

            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = ChaosSpearVisuals.yellowGlowMaterial;
            pr.renderMode = ParticleSystemRenderMode.Billboard;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
        }

        // Each spark has its own line renderer and its own staggered timer
        private void BuildArcs() {
            arcs = new LineRenderer[3];
            arcTimers = new float[arcs.Length];
            arcVisibleUntil = new float[arcs.Length];
            for (int i = 0; i < arcs.Length; i++) {
                GameObject go = new GameObject("Spark" + i);
                go.transform.SetParent(root.transform, false);
                LineRenderer lr = go.AddComponent<LineRenderer>();
                lr.useWorldSpace = true;
                lr.sharedMaterial = ChaosSpearVisuals.yellowBeamMaterial;
                lr.textureMode = LineTextureMode.Stretch;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.widthMultiplier = 0.06f;
                // Width tapers from 0.06 at the start to 0.018 at the end.
                lr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.3f);
                lr.startColor = Color.white;
                lr.endColor = ChaosSpearVisuals.yellow;
                lr.positionCount = 0;
                arcs[i] = lr;
                // Staggered first timers keep the three sparks from firing together.
                arcTimers[i] = Random.Range(0.1f, 0.6f);
            }
        }

        private void Update() {
            // Hidden while the model is invisible
            bool visible = !characterModel || characterModel.invisibilityCount <= 0;
            if (root && root.activeSelf != visible) root.SetActive(visible);
            // Flames and halo are not under the root, so their emission is toggled separately
            foreach (ParticleSystem ps in GetAuraSystems()) {
                if (!ps) continue;
                ParticleSystem.EmissionModule em = ps.emission;
                // Disabling emission stops new particles while existing ones live out their
                // lifetime.
                em.enabled = visible;
            }
            // While hidden, the spark timers are not advanced.
            if (!visible || arcs == null || !bodyRenderer) return;

            // World-space bounds of the body renderer, read once per frame for all sparks.
            Bounds bounds = bodyRenderer.bounds;
            for (int i = 0; i < arcs.Length; i++) {
                arcTimers[i] -= Time.deltaTime;
                if (arcTimers[i] <= 0f) {
                    // After firing, the next redraw comes in 0.25 to 0.7 s and the spark shows for
                    // 0.05 to 0.09 s; e.g. firing at 10.0 with 0.07 and 0.5 shows it until 10.07
                    // and redraws around 10.5.
                    arcTimers[i] = Random.Range(0.25f, 0.7f);
                    arcVisibleUntil[i] = Time.time + Random.Range(0.05f, 0.09f);
                    Shape(arcs[i], bounds);
                }
                if (Time.time > arcVisibleUntil[i] && arcs[i].positionCount > 0) arcs[i].positionCount = 0;
            }
        }

        // Flames and halo are children of the model, not of the root, so they
        // have to be destroyed through their own references. Cached so the
        // visibility toggle in Update does not search by name every frame
        private ParticleSystem[] GetAuraSystems() {
            if (auraSystems == null) {
                // Built on first call from the same names used when creating the objects; an entry
                // stays null if its object was not found, and Update skips nulls.
                Transform flamesT = bodyRenderer.transform.Find("Flames");
                Transform haloT = HaloCenter().Find("Halo");
                auraSystems = new ParticleSystem[] {
                    flamesT ? flamesT.GetComponent<ParticleSystem>() : null,
                    haloT ? haloT.GetComponent<ParticleSystem>() : null
                };
            }
            return auraSystems;
        }

        // A short jagged segment starting on the edge of the body's bounds
        private void Shape(LineRenderer line, Bounds bounds) {
            Vector3 Edge() {
                Vector3 d = Random.onUnitSphere;
                d.y *= 1.4f;
                // The y of the direction is stretched by 1.4 before renormalising, biasing starts
                // toward top and bottom, then scaled onto an ellipsoid 5% larger than the bounds'
                // extents.
                return bounds.center + Vector3.Scale(d.normalized, bounds.extents * 1.05f);
            }

            Vector3 a = Edge();
            Vector3 b = a + Random.onUnitSphere * Random.Range(0.35f, 0.7f);
            // The integer overload excludes the maximum, giving 4 to 6 segments and 5 to 7 points.
            int segments = Random.Range(4, 7);
            points.Clear();
            // A direction perpendicular to the segment, used to zigzag the inner points sideways.
            Vector3 off = Vector3.Cross((b - a).normalized, Random.onUnitSphere).normalized;
            for (int i = 0; i <= segments; i++) {
                float t = i / (float)segments;
                Vector3 p = Vector3.Lerp(a, b, t);
                // Endpoints stay unjittered; inner points shift up to 0.12 sideways plus up to
                // 0.05 in any direction.
                if (i > 0 && i < segments) {
                    p += off * Random.Range(-0.12f, 0.12f) + Random.insideUnitSphere * 0.05f;
                }
                points.Add(p);
            }
            line.positionCount = points.Count;
            line.SetPositions(points.ToArray());
        }

        private void OnDestroy() {
            if (root) Destroy(root);
            // When the systems were cached they are destroyed by reference and the name search
            // below is skipped.
            if (auraSystems != null) {
                foreach (ParticleSystem ps in auraSystems) {
                    if (ps) Destroy(ps.gameObject);
                }
                return;
            }
            // Without a cache, e.g. when destroyed before the first Update, the flames and halo
            // are looked up by name.
            if (bodyRenderer) {
                Transform flamesT = bodyRenderer.transform.Find("Flames");
                if (flamesT) Destroy(flamesT.gameObject);
                Transform haloT = HaloCenter().Find("Halo");
                if (haloT) Destroy(haloT.gameObject);
            }
        }
    }
}
