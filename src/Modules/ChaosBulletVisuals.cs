/*
 * Builds the Chaos Gun's effect prefabs, a tracer, a burst and a ring flash, and spawns two
 * runtime spark effects shaped by the gun's mesh. Every builder depends on the yellow materials in
 * ChaosSpearVisuals and checks Ready first, returning null or doing nothing when they are missing,
 * so those materials must exist beforehand. The prefab builders clone an empty GameObject through
 * PrefabAPI, add EffectComponent and VFXAttributes, layer particle systems, lines and lights on
 * the clone, and pass the result to Assets.RegisterEffect. SpawnDissolve and CreateHeldAura
 * instead create scene objects directly and share their emitter setup through MeshParticles.
 */
using R2API;
using RoR2;
using ShadowTheHedgehog.Components;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    /// <summary>
    /// Constructors for the Chaos Gun's plasma tracer, impact burst and ring
    /// flash.
    /// </summary>
    internal static class ChaosBulletVisuals
    {
        /// <summary>
        /// True only when both yellow materials exist; every builder below checks this first.
        /// </summary>
        internal static bool Ready =>
            ChaosSpearVisuals.yellowGlowMaterial && ChaosSpearVisuals.yellowBeamMaterial;

        /// <summary>
        /// headScale scales the head and, when light is true, the light's range; speed is only
        /// stored on the ChaosBulletTracer component.
        /// </summary>
        internal static GameObject CreateTracer(string name, float headScale, float speed, bool light = false)
        {
            if (!Ready)
                return null;

            Color glow = ChaosSpearVisuals.yellow;
            Color core = ChaosSpearVisuals.yellowCore;

            GameObject prefab = new GameObject(name);
            GameObject tracer = PrefabAPI.InstantiateClone(prefab, name, false);
            // Only the clone is kept; the temporary source object is destroyed right after
            // cloning.
            Object.Destroy(prefab);

            EffectComponent effect = tracer.AddComponent<EffectComponent>();
            // The effect is not scaled, moved to or parented under the referenced transform, and
            // the empty soundName means no sound plays.
            effect.applyScale = false;
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = false;
            effect.soundName = "";
            VFXAttributes attributes = tracer.AddComponent<VFXAttributes>();
            attributes.DoNotPool = true;
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Medium;

            ChaosBulletTracer component = tracer.AddComponent<ChaosBulletTracer>();
            component.speed = speed;

            // The head carries all the visible plasma.
            GameObject headRoot = new GameObject("Head");
            headRoot.transform.SetParent(tracer.transform, false);
            headRoot.transform.localScale = Vector3.one * headScale;
            // The head starts inactive, so its glow, rays, bolt lines and light stay hidden in the
            // prefab until the object stored in component.head is activated.
            headRoot.SetActive(false);
            component.head = headRoot;

            Material material = ChaosSpearVisuals.yellowGlowMaterial;

            // Bright white glow at the head.
            ParticleSystem mass = ChaosSpearVisuals.CreateParticles("HeadGlow", headRoot.transform, material).GetComponent<ParticleSystem>();
            var mainMass = mass.main;
            // A short lifetime with a fixed rate means 120 per second over 0.06 s keeps about
            // seven glow particles alive, well under the cap of 20. Local space keeps them on the
            // head as it moves.
            mainMass.startLifetime = 0.06f;
            mainMass.startSpeed = 0f;
            mainMass.startSize = new ParticleSystem.MinMaxCurve(1.4f, 1.9f);
            mainMass.startColor = Color.white;
            mainMass.simulationSpace = ParticleSystemSimulationSpace.Local;
            mainMass.maxParticles = 20;
            var emissionMass = mass.emission;
            emissionMass.rateOverTime = 120f;
            var shapeMass = mass.shape;
            shapeMass.enabled = false;

            // Lightning scattered around the head.
            ParticleSystem shards = ChaosSpearVisuals.CreateParticles("HeadRays", headRoot.transform, material).GetComponent<ParticleSystem>();
            var mainShards = shards.main;
            // Zero speed and local space keep these shards on the head; 200 per second with up to
            // 0.07 s of life gives about 14 alive against a cap of 30.
            mainShards.startLifetime = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            mainShards.startSpeed = 0f;
            mainShards.startSize3D = true;
            // startSize3D lets X and Y differ, so each shard is a thin streak 0.08 to 0.16 wide
            // and 1.5 to 3.2 long, turned to a random angle across the full 2π radians.
            mainShards.startSizeX = new ParticleSystem.MinMaxCurve(0.08f, 0.16f);
            mainShards.startSizeY = new ParticleSystem.MinMaxCurve(1.5f, 3.2f);
            mainShards.startSizeZ = 1f;
            mainShards.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            mainShards.startColor = new ParticleSystem.MinMaxGradient(Color.white, core);
            mainShards.simulationSpace = ParticleSystemSimulationSpace.Local;
            mainShards.maxParticles = 30;
            var emissionShards = shards.emission;
            emissionShards.rateOverTime = 200f;
            var shapeShards = shards.shape;
            shapeShards.enabled = false;

            // Lightning bolt lines.
            LightningTrail bolts = headRoot.AddComponent<LightningTrail>();
            // There are two bolt lines: index 0 tapers from width 1 and ends in the core colour,
            // and index 1 starts at half width and ends in the glow colour.
            bolts.lines = new LineRenderer[2];
            for (int i = 0; i < bolts.lines.Length; i++)
            {
                GameObject boltObj = new GameObject("Lightning" + i);
                boltObj.transform.SetParent(headRoot.transform, false);
                LineRenderer line = boltObj.AddComponent<LineRenderer>();
                // The lines use world-space points and start with positionCount 0, so each draws
                // nothing until positions are set on it.
                line.useWorldSpace = true;
                line.sharedMaterial = ChaosSpearVisuals.yellowBeamMaterial;
                line.textureMode = LineTextureMode.Stretch;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.numCapVertices = 0;
                line.positionCount = 0;
                line.widthCurve = AnimationCurve.Linear(0f, i == 0 ? 1f : 0.5f, 1f, 0.05f);
                line.startColor = Color.white;
                line.endColor = i == 0 ? core : glow;
                bolts.lines[i] = line;
            }

            if (light)
            {
                Light headLight = headRoot.AddComponent<Light>();
                headLight.type = LightType.Point;
                headLight.color = glow;
                // Example: a headScale of 0.5 gives a range of 3 + 3 = 6 units, and a headScale of
                // 0 still leaves 3.
                headLight.range = 3f + 6f * headScale;
                headLight.intensity = 3f;
                headLight.shadows = LightShadows.None;
                // The light is handed to the LightningTrail as its flickerLight; when light is
                // false, that field is not set here.
                bolts.flickerLight = headLight;
            }

            Assets.RegisterEffect(tracer);
            return tracer;
        }

        /// <summary>
        /// size scales the disc, ray and spark dimensions, the spark speed and the light range.
        /// followMuzzle turns on both parenting and positioning at the referenced transform.
        /// </summary>
        internal static GameObject CreateBurst(string name, float size, int rayCount, bool followMuzzle)
        {
            if (!Ready)
                return null;

            Color glow = ChaosSpearVisuals.yellow;
            Color core = ChaosSpearVisuals.yellowCore;

            GameObject prefab = new GameObject(name);
            GameObject burst = PrefabAPI.InstantiateClone(prefab, name, false);
            Object.Destroy(prefab);

            EffectComponent effect = burst.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = followMuzzle;
            effect.positionAtReferencedTransform = followMuzzle;
            effect.soundName = "";
            VFXAttributes attributes = burst.AddComponent<VFXAttributes>();
            attributes.DoNotPool = true;
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // The whole burst is destroyed 0.6 s after spawning, which is longer than any
            // startLifetime set below.
            burst.AddComponent<DestroyOnTimer>().duration = 0.6f;

            Material material = ChaosSpearVisuals.yellowGlowMaterial;

            // Flash disc.
            ParticleSystem disc = ChaosSpearVisuals.CreateParticles("Glow", burst.transform, material).GetComponent<ParticleSystem>();
            ChaosSpearVisuals.ConfigureBurst(disc, 1, 0.16f);
            var mainDisc = disc.main;
            // Example: size 1.5 gives a 3.6-unit disc, which the size curve eases down to a fifth
            // of that by the end of its life.
            mainDisc.startSize = 2.4f * size;
            mainDisc.startColor = Color.white;
            var sizeDisc = disc.sizeOverLifetime;
            sizeDisc.enabled = true;
            sizeDisc.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0.2f));
            var colorDisc = disc.colorOverLifetime;
            colorDisc.enabled = true;
            colorDisc.color = ChaosSpearVisuals.FadeOut();

            // Tendril rays.
            ParticleSystem rays = ChaosSpearVisuals.CreateParticles("Rays", burst.transform, material).GetComponent<ParticleSystem>();
            ChaosSpearVisuals.ConfigureBurst(rays, rayCount, 0.14f);
            var mainRays = rays.main;
            mainRays.startLifetime = new ParticleSystem.MinMaxCurve(0.08f, 0.16f);
            mainRays.startSize3D = true;
            mainRays.startSizeX = new ParticleSystem.MinMaxCurve(0.08f * size, 0.18f * size);
            // Rays are thin and long, and both sizes scale with size: at size 1 each ray is 0.08
            // to 0.18 wide and 1.4 to 3 long.
            mainRays.startSizeY = new ParticleSystem.MinMaxCurve(1.4f * size, 3f * size);
            mainRays.startSizeZ = 1f;
            mainRays.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            mainRays.startColor = new ParticleSystem.MinMaxGradient(Color.white, core);
            var colorRays = rays.colorOverLifetime;
            colorRays.enabled = true;
            colorRays.color = ChaosSpearVisuals.FadeOut();

            // Stretched sparks flying out of a small sphere.
            int sparkCount = Mathf.Max(4, rayCount);
            GameObject spark = ChaosSpearVisuals.CreateParticles("Sparks", burst.transform, material);
            ParticleSystem sparks = spark.GetComponent<ParticleSystem>();
            ChaosSpearVisuals.ConfigureBurst(sparks, sparkCount, 0.2f);
            var mainSparks = sparks.main;
            mainSparks.startLifetime = new ParticleSystem.MinMaxCurve(0.1f, 0.25f);
            // Sparks leave a sphere of radius 0.1 at 4 to 11 units per second, multiplied by size.
            mainSparks.startSpeed = new ParticleSystem.MinMaxCurve(4f * size, 11f * size);
            mainSparks.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            mainSparks.startColor = new ParticleSystem.MinMaxGradient(core, Color.white);
            var shapeSparks = sparks.shape;
            shapeSparks.enabled = true;
            shapeSparks.shapeType = ParticleSystemShapeType.Sphere;
            shapeSparks.radius = 0.1f;
            ParticleSystemRenderer sparkRenderer = spark.GetComponent<ParticleSystemRenderer>();
            // Stretch mode draws each spark lengthened along its velocity, here by a factor of 4.
            sparkRenderer.renderMode = ParticleSystemRenderMode.Stretch;
            sparkRenderer.lengthScale = 4f;

            // Local flash light.
            Light flashLight = burst.AddComponent<Light>();
            flashLight.type = LightType.Point;
            flashLight.color = glow;
            // Example: size 0.5 gives a range of 4.5, and size 2 gives 12.
            flashLight.range = 5f * size + 2f;
            flashLight.intensity = 4f;
            flashLight.shadows = LightShadows.None;
            burst.AddComponent<FadeLight>().duration = 0.18f;

            Assets.RegisterEffect(burst);
            return burst;
        }

        /// <summary>
        /// Builds a fixed-size flash that takes no scale parameter, unlike CreateBurst.
        /// </summary>
        internal static GameObject CreateRingFlash(string name)
        {
            if (!Ready)
                return null;

            Color glow = ChaosSpearVisuals.yellow;
            Color core = ChaosSpearVisuals.yellowCore;

            GameObject prefab = new GameObject(name);
            GameObject flash = PrefabAPI.InstantiateClone(prefab, name, false);
            Object.Destroy(prefab);

            EffectComponent effect = flash.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = false;
            effect.soundName = "";
            VFXAttributes attributes = flash.AddComponent<VFXAttributes>();
            attributes.DoNotPool = true;
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            flash.AddComponent<DestroyOnTimer>().duration = 0.6f;

            Material material = ChaosSpearVisuals.yellowGlowMaterial;

            // Non-uniform "streak" billboard: wide in X, thin in Y.
            ParticleSystem streak = ChaosSpearVisuals.CreateParticles("Streak", flash.transform, material).GetComponent<ParticleSystem>();
            ChaosSpearVisuals.ConfigureBurst(streak, 1, 0.4f);
            var mainStreak = streak.main;
            mainStreak.startSize3D = true;
            // A single wide, flat billboard, 7 units across and 0.14 high.
            mainStreak.startSizeX = 7f;
            mainStreak.startSizeY = 0.14f;
            mainStreak.startSizeZ = 1f;
            mainStreak.startColor = Color.white;
            var sizeStreak = streak.sizeOverLifetime;
            sizeStreak.enabled = true;
            // separateAxes lets the X and Y curves differ. X opens from 15% to full width by a
            // quarter of the lifetime and settles at 60%, while Y swells to 130% at 0.3 and thins
            // to 20%, so the streak widens as it flattens.
            sizeStreak.separateAxes = true;
            sizeStreak.x = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.15f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0.6f)));
            sizeStreak.y = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.3f, 1.3f), new Keyframe(1f, 0.2f)));
            sizeStreak.z = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Constant(0f, 1f, 1f));
            var colorStreak = streak.colorOverLifetime;
            colorStreak.enabled = true;
            colorStreak.color = ChaosSpearVisuals.FadeOut();

            // Central glow disc shrinking quickly.
            ParticleSystem disc = ChaosSpearVisuals.CreateParticles("Core", flash.transform, material).GetComponent<ParticleSystem>();
            ChaosSpearVisuals.ConfigureBurst(disc, 1, 0.3f);
            var mainDisc = disc.main;
            mainDisc.startSize = 1.6f;
            mainDisc.startColor = Color.white;
            var sizeDisc = disc.sizeOverLifetime;
            sizeDisc.enabled = true;
            // The core disc eases from 1.6 units down to a tenth of that size.
            sizeDisc.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0.1f));
            var colorDisc = disc.colorOverLifetime;
            colorDisc.enabled = true;
            colorDisc.color = ChaosSpearVisuals.FadeOut();

            // Short radial ray burst.
            ParticleSystem rays = ChaosSpearVisuals.CreateParticles("Rays", flash.transform, material).GetComponent<ParticleSystem>();
            // Eight rays, smaller than the burst's: 0.05 to 0.1 wide and 1.2 to 2.6 long.
            ChaosSpearVisuals.ConfigureBurst(rays, 8, 0.2f);
            var mainRays = rays.main;
            mainRays.startLifetime = new ParticleSystem.MinMaxCurve(0.12f, 0.22f);
            mainRays.startSize3D = true;
            mainRays.startSizeX = new ParticleSystem.MinMaxCurve(0.05f, 0.1f);
            mainRays.startSizeY = new ParticleSystem.MinMaxCurve(1.2f, 2.6f);
            mainRays.startSizeZ = 1f;
            mainRays.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            mainRays.startColor = new ParticleSystem.MinMaxGradient(Color.white, core);
            var colorRays = rays.colorOverLifetime;
            colorRays.enabled = true;
            colorRays.color = ChaosSpearVisuals.FadeOut();

            Light flashLight = flash.AddComponent<Light>();
            flashLight.type = LightType.Point;
            flashLight.color = glow;
            // A fixed light that is stronger than the burst's, with range 12 and intensity 6.
            flashLight.range = 12f;
            flashLight.intensity = 6f;
            flashLight.shadows = LightShadows.None;
            flash.AddComponent<FadeLight>().duration = 0.4f;

            Assets.RegisterEffect(flash);
            return flash;
        }

        /// <summary>
        /// A one-shot burst of sparks shaped by the gun's mesh, placed at the
        /// gun's position, rotation and scale, with a fading light. When a
        /// flash effect is given it is spawned at the gun's renderer centre.
        /// </summary>
        internal static void SpawnDissolve(Mesh mesh, Transform gun, GameObject flashEffect)
        {
            // Returns silently when the materials, the mesh or the gun is missing.
            if (!Ready || !mesh || !gun)
                return;

            // This is a plain scene object, not a registered effect. Copying the gun's position,
            // rotation and lossyScale places the mesh-shaped emitter over the gun, because
            // MeshParticles uses Shape scaling.
            GameObject dissolve = new GameObject("ShadowGunDissolve");
            dissolve.transform.SetPositionAndRotation(gun.position, gun.rotation);
            dissolve.transform.localScale = gun.lossyScale;
            ParticleSystem sparks = MeshParticles(dissolve.transform, mesh, ChaosSpearVisuals.yellowGlowMaterial);

            // The duration can only be set on a stopped system; the burst is played once it is set up.
            sparks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = sparks.main;
            main.loop = false;
            // A non-looping 0.2 s cycle whose only emission is the 90-particle burst at time 0,
            // since rateOverTime is zero; the cap of 120 leaves room for all of them.
            main.duration = 0.2f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
            // Negative gravity makes the sparks drift upward.
            main.gravityModifier = -0.35f;
            main.maxParticles = 120;
            var emission = sparks.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)90) });
            sparks.Play();

            Light flashLight = dissolve.AddComponent<Light>();
            flashLight.type = LightType.Point;
            flashLight.color = ChaosSpearVisuals.yellow;
            flashLight.range = 5f;
            flashLight.intensity = 4f;
            flashLight.shadows = LightShadows.None;
            dissolve.AddComponent<FadeLight>().duration = 0.45f;

            // The object is destroyed after 1.2 s, which is after the longest spark lifetime of
            // 0.9 s.
            Object.Destroy(dissolve, 1.2f);

            // Optional flash effect centred on the gun.
            if (flashEffect)
            {
                // The flash is centred on the MeshRenderer's bounds when the gun has one, and
                // otherwise on the gun's pivot; the false argument spawns it without transmitting
                // it over the network.
                MeshRenderer gunRenderer = gun.GetComponent<MeshRenderer>();
                EffectManager.SpawnEffect(flashEffect, new EffectData
                {
                    origin = gunRenderer ? gunRenderer.bounds.center : gun.position
                }, false);
            }
        }

        /// <summary>
        /// A looping aura of sparks on the gun mesh, parented to the gun, with
        /// a flickering light. Cap of 40 particles.
        /// </summary>
        internal static GameObject CreateHeldAura(Transform gun, Mesh mesh)
        {
            // Returns null when the materials, the gun or the mesh is missing. The aura is a child
            // of the gun, so it is destroyed along with the gun.
            if (!Ready || !gun || !mesh)
                return null;

            GameObject root = new GameObject("ShadowGunChaosAura");
            root.transform.SetParent(gun, false);
            // The aura takes the gun's layer, so any camera whose culling mask shows the gun also
            // shows the aura.
            root.layer = gun.gameObject.layer;

            ParticleSystem sparks = MeshParticles(root.transform, mesh, ChaosSpearVisuals.yellowGlowMaterial);
            var main = sparks.main;
            // The system loops at a steady 22 per second, and lifetimes of 0.25 to 0.5 s keep
            // about 6 to 11 sparks alive against the cap of 40.
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.1f);
            main.gravityModifier = -0.25f;
            main.maxParticles = 40;
            var emission = sparks.emission;
            emission.rateOverTime = 22f;

            Light auraLight = root.AddComponent<Light>();
            auraLight.type = LightType.Point;
            auraLight.color = ChaosSpearVisuals.yellow;
            auraLight.range = 2.5f;
            auraLight.intensity = 1.5f;
            auraLight.shadows = LightShadows.None;
            ChaosAuraFlicker flicker = root.AddComponent<ChaosAuraFlicker>();
            flicker.auraLight = auraLight;

            sparks.Play();
            return root;
        }

        // The shape-module-mesh template shared by the dissolve and the aura.
        private static ParticleSystem MeshParticles(Transform parent, Mesh mesh, Material material)
        {
            // Creates a child named Sparks under parent and returns its ParticleSystem already
            // playing; callers then adjust the main and emission settings.
            GameObject holder = new GameObject("Sparks");
            holder.transform.SetParent(parent, false);
            ParticleSystem particles = holder.AddComponent<ParticleSystem>();
            // The system is stopped and cleared right after creation, so the configuration below
            // starts from an empty system.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = particles.main;
            // Shape scaling applies the parent's scale to the mesh shape, so the emitter matches a
            // scaled gun. World simulation leaves emitted sparks behind as the parent moves.
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.playOnAwake = true;
            main.startColor = new ParticleSystem.MinMaxGradient(ChaosSpearVisuals.yellowCore, Color.white);

            var shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Mesh;
            // Particles are emitted from the mesh's triangle surfaces.
            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
            shape.mesh = mesh;

            var color = particles.colorOverLifetime;
            color.enabled = true;
            color.color = ChaosSpearVisuals.FadeOut();
            var size = particles.sizeOverLifetime;
            size.enabled = true;
            // Sparks shrink linearly to a fifth of their start size while they fade.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

            ParticleSystemRenderer sparkRenderer = holder.GetComponent<ParticleSystemRenderer>();
            sparkRenderer.sharedMaterial = material;
            sparkRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            sparkRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // The system is started before returning. SpawnDissolve stops it again to change its
            // duration, while CreateHeldAura keeps it running.
            particles.Play();
            return particles;
        }
    }
}
