/*
 * Builds the Chaos Spear's projectile ghosts and a teleport flash effect entirely in code when
 * Create runs, starting from a material on the game's omni explosion prefab. Create finds that
 * material, generates two procedural textures, and then clones the material once per color through
 * Tinted, where a color ramp does the recoloring. The ghost and flash builders share the
 * CreateParticles, ConfigureBurst and FadeOut helpers. The glow and beam textures live in static
 * fields that Tinted reads, so they have to be generated before any ghost or flash is built.
 */
using RoR2;
using RoR2.Projectile;
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using RoR2BepInExPack;

namespace ShadowTheHedgehog.Modules
{
    // build-in-code visuals for the Chaos Spear: lightning ball projectile + end
    // flash, everything copied off the game's own materials/prefabs at runtime
    // rather than shipping asset bundles
    internal static class ChaosSpearVisuals
    {
        /// <summary>
        /// yellow and red each pair with a core color that becomes the brighter ramp stop, while
        /// cyan drives only the teleport flash.
        /// </summary>
        internal static readonly Color yellow = new Color(1f, 0.93f, 0.12f);
        internal static readonly Color yellowCore = new Color(1f, 1f, 0.82f);
        internal static readonly Color red = new Color(0.95f, 0.1f, 0.06f);
        internal static readonly Color redCore = new Color(1f, 0.75f, 0.65f);
        internal static readonly Color cyan = new Color(0.25f, 0.95f, 1f);

        /// <summary>
        /// Every material built by Tinted reads these textures; while they are still null, Tinted
        /// puts Texture2D.whiteTexture in _MainTex instead.
        /// </summary>
        private static Texture2D glowTexture;
        private static Texture2D beamTexture;

        /// <summary>
        /// These stay null if Create throws before reaching them.
        /// </summary>
        internal static GameObject yellowGhost;
        internal static GameObject redGhost;
        internal static Material yellowGlowMaterial;
        internal static Material yellowBeamMaterial;

        /// <summary>
        /// The ramp stops run from two fully transparent copies of color, through color at 35%
        /// alpha, then color, coreColor and finally white; CreateGhost builds the same array
        /// inline.
        /// </summary>
        internal static Texture2D Ramp(Color color, Color coreColor)
        {
            Color invisible = new Color(color.r, color.g, color.b, 0f);
            return Assets.CreateRamp(new[] {
                invisible, invisible, new Color(color.r, color.g, color.b, 0.35f), color, coreColor, Color.white });
        }

        internal static void Create()
        {
            // A throw skips every later step, so if CreateGhost fails, the materials and the flash
            // are never built and Assets.chaosControlEffect keeps its previous value.
            try
            {
                // cloud can be null when the prefab yields no usable material, and Tinted then
                // starts from Sprites/Default.
                Material cloud = FindGlowMaterial();
                // These two must run before CreateGhost, because Tinted reads the static texture
                // fields.
                glowTexture = CreateGlowTexture();
                beamTexture = CreateBeamTexture();

                yellowGhost = CreateGhost("ShadowChaosSpearGhostYellow", cloud, yellow, yellowCore);
                redGhost = CreateGhost("ShadowChaosSpearGhostRed", cloud, red, redCore);

                // plain tinted materials, no electricity
                Texture2D yellowRamp = Ramp(yellow, yellowCore);
                // The glow and beam variants share one ramp and differ only in the texture placed
                // in _MainTex.
                yellowGlowMaterial = Tinted(cloud, yellow, yellowRamp, glowTexture);
                yellowBeamMaterial = Tinted(cloud, yellow, yellowRamp, beamTexture);

                // The flash is registered as an effect first and then stored on Assets for other
                // code to spawn.
                GameObject flash = CreateTeleportFlash("ShadowChaosControlFlash", cloud);
                if (flash)
                {
                    Assets.RegisterEffect(flash);
                    Assets.chaosControlEffect = flash;
                }
            }
            catch (System.Exception e)
            {
                // The exception text is appended so the step that failed shows up in the log.
                Log.Info("Failed to build Chaos Spear visuals, using the default look: " + e);
            }
        }

        // a Cloud Remap material (RemapTex driven); if none is found the first
        // usable material is returned instead
        private static Material FindGlowMaterial()
        {
            // WaitForCompletion blocks until the prefab loads, which makes this search synchronous
            // within Create.
            GameObject source = Addressables
                .LoadAssetAsync<GameObject>(GameAssetPaths.RoR2_Base_Common_VFX.OmniExplosionVFX_prefab)
                .WaitForCompletion();
            Material fallback = null;
            if (source)
            {
                // Passing true includes renderers on inactive children in the search.
                foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        if (!material || !material.shader) continue;
                        Log.Info("[Chaos Spear VFX] candidate material " + material.name + " / shader " + material.shader.name);
                        // The first material, in renderer order, that both uses a Cloud Remap
                        // shader and exposes _RemapTex is returned at once.
                        if (material.shader.name.Contains("Cloud Remap") && material.HasProperty("_RemapTex"))
                        {
                            Log.Info("[Chaos Spear VFX] using " + material.name);
                            return material;
                        }
                        // Only the first usable material seen becomes the fallback, even if it is
                        // found before a later Cloud Remap match.
                        if (!fallback) fallback = material;
                    }
                }
            }
            Log.Info("[Chaos Spear VFX] no Cloud Remap material found, using fallback " + (fallback ? fallback.name : "null"));
            // This returns null when the prefab failed to load or no renderer held a material with
            // a shader.
            return fallback;
        }

        /// <summary>
        /// A new Material is always created, so the game's shared source asset is never modified;
        /// each property is set only when the shader has it, which lets the same code handle both a
        /// Cloud Remap source and the Sprites/Default fallback.
        /// </summary>
        private static Material Tinted(Material source, Color color, Texture2D ramp, Texture2D texture)
        {
            Material material = source
                ? new Material(source)
                : new Material(Shader.Find("Sprites/Default"));

            if (material.HasProperty("_MainTex"))
                material.SetTexture("_MainTex", texture ? texture : Texture2D.whiteTexture);
            // The cloud textures are overwritten with plain white so that none of the source
            // effect's cloud textures carry over.
            if (material.HasProperty("_Cloud1Tex"))
                material.SetTexture("_Cloud1Tex", Texture2D.whiteTexture);
            if (material.HasProperty("_Cloud2Tex"))
                material.SetTexture("_Cloud2Tex", Texture2D.whiteTexture);

            if (material.HasProperty("_TintColor")) material.SetColor("_TintColor", color);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
            if (material.HasProperty("_EmColor")) material.SetColor("_EmColor", color);
            if (material.HasProperty("_RemapTex")) material.SetTexture("_RemapTex", ramp);

            // These are fixed values; _Cull 0 is CullMode.Off, so the quads draw from both sides.
            if (material.HasProperty("_Boost")) material.SetFloat("_Boost", 3.0f);
            if (material.HasProperty("_AlphaBoost")) material.SetFloat("_AlphaBoost", 1.5f);
            if (material.HasProperty("_InvFade")) material.SetFloat("_InvFade", 0f);
            if (material.HasProperty("_Cull")) material.SetFloat("_Cull", 0f);

            return material;
        }

        // a lightning orb ghost: fat white core, short white rays, and three bolt lines
        private static GameObject CreateGhost(string name, Material baseMaterial, Color color, Color coreColor)
        {
            Color invisible = new Color(color.r, color.g, color.b, 0f);
            Texture2D ramp = Assets.CreateRamp(new[] {
                invisible, invisible, new Color(color.r, color.g, color.b, 0.35f), color, coreColor, Color.white });
            Material glowMaterial = Tinted(baseMaterial, color, ramp, glowTexture);
            Material beamMaterial = Tinted(baseMaterial, color, ramp, beamTexture);

            GameObject prefab = new GameObject(name);
            GameObject ghost = PrefabAPI.InstantiateClone(prefab, name, false);
            Object.Destroy(prefab);

            ProjectileGhostController controller = ghost.AddComponent<ProjectileGhostController>();
            // Together with the Hierarchy scaling that CreateParticles sets, this lets the
            // particle sizes follow the projectile's scale.
            controller.inheritScaleFromProjectile = true;

            VFXAttributes attributes = ghost.AddComponent<VFXAttributes>();
            attributes.DoNotPool = true;

            // big white cloud at the tip: spawn rate above the particle count makes
            // it a solid cloud that only fades at the ends
            ParticleSystem head = CreateParticles("HeadGlow", ghost.transform, glowMaterial)
                .GetComponent<ParticleSystem>();
            // Lifetime 0.06 s at 120 per second keeps about 7 particles alive at once, well under
            // the cap of 20, so the cloud stays constantly refilled.
            ParticleSystem.MainModule headMain = head.main;
            headMain.startLifetime = 0.06f;
            headMain.startSpeed = 0f;
            headMain.startSize = new ParticleSystem.MinMaxCurve(1.4f, 1.9f);
            headMain.startColor = Color.white;
            headMain.simulationSpace = ParticleSystemSimulationSpace.Local;
            headMain.maxParticles = 20;
            ParticleSystem.EmissionModule headEmission = head.emission;
            headEmission.rateOverTime = 120f;
            ParticleSystem.ShapeModule headShape = head.shape;
            // With the shape module off, every particle spawns at the emitter origin, and a start
            // speed of 0 keeps it there.
            headShape.enabled = false;

            // halo, same mechanic as the cloud: spawn rate above the particle count
            // makes it one static ring that flickers through the textures, with no
            // travel trail
            ParticleSystem halo = CreateParticles("HeadRays", ghost.transform, glowMaterial)
                .GetComponent<ParticleSystem>();
            ParticleSystem.MainModule rayMain = halo.main;
            // At 260 per second with lifetimes of 0.03–0.07 s, roughly 8–18 rays are alive at
            // once, under the cap of 40.
            rayMain.startLifetime = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            rayMain.startSpeed = 0f;
            // With startSize3D on, X sets the thickness and Y the length, and a random start
            // rotation between 0 and 2π radians spreads the rays all around the billboard.
            rayMain.startSize3D = true;
            rayMain.startSizeX = new ParticleSystem.MinMaxCurve(0.08f, 0.16f); // ray thickness
            rayMain.startSizeY = new ParticleSystem.MinMaxCurve(1.5f, 3.2f);   // ray length
            rayMain.startSizeZ = 1f;
            rayMain.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            rayMain.startColor = new ParticleSystem.MinMaxGradient(Color.white, coreColor);
            rayMain.simulationSpace = ParticleSystemSimulationSpace.Local;
            rayMain.maxParticles = 40;
            ParticleSystem.EmissionModule rayEmission = halo.emission;
            rayEmission.rateOverTime = 260f;
            ParticleSystem.ShapeModule rayShape = halo.shape;
            rayShape.enabled = false;

            // three bolt lines in world space
            LightningTrail trail = ghost.AddComponent<LightningTrail>();
            // Three bolt lines are created, and each starts with positionCount 0, so nothing draws
            // until points are set; the points are read in world space.
            trail.lines = new LineRenderer[3];
            for (int i = 0; i < trail.lines.Length; i++)
            {
                GameObject boltObject = new GameObject("Lightning" + i);
                boltObject.transform.SetParent(ghost.transform, false);

                LineRenderer bolt = boltObject.AddComponent<LineRenderer>();
                bolt.useWorldSpace = true;
                bolt.sharedMaterial = beamMaterial;
                bolt.textureMode = LineTextureMode.Stretch;
                bolt.shadowCastingMode = ShadowCastingMode.Off;
                bolt.numCapVertices = 0;
                bolt.positionCount = 0;
                // thick white core, colored falloff
                bolt.widthCurve = AnimationCurve.Linear(0f, i == 0 ? 1f : 0.5f, 1f, 0.05f);
                bolt.startColor = Color.white;
                bolt.endColor = i == 0 ? coreColor : color;
                trail.lines[i] = bolt;
            }

            GameObject sparksObject = CreateParticles("Sparks", ghost.transform, glowMaterial);
            ParticleSystem sparks = sparksObject.GetComponent<ParticleSystem>();
            ParticleSystem.MainModule sparkMain = sparks.main;
            sparkMain.startLifetime = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            sparkMain.startSpeed = new ParticleSystem.MinMaxCurve(5f, 12f);
            sparkMain.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.14f);
            sparkMain.startColor = new ParticleSystem.MinMaxGradient(coreColor, Color.white);
            // Sparks simulate in world space, so they stay behind as the ghost moves; at 5–12
            // units per second over 0.05–0.12 s, each one travels about 0.25–1.44 units.
            sparkMain.simulationSpace = ParticleSystemSimulationSpace.World;
            sparkMain.maxParticles = 60;
            ParticleSystem.EmissionModule sparkEmission = sparks.emission;
            sparkEmission.rateOverTime = 60f;
            ParticleSystem.ShapeModule sparkShape = sparks.shape;
            sparkShape.shapeType = ParticleSystemShapeType.Sphere;
            sparkShape.radius = 0.3f;
            ParticleSystemRenderer sparkRenderer = sparksObject.GetComponent<ParticleSystemRenderer>();
            // Stretch rendering with lengthScale 4 draws each spark as a streak along its
            // velocity.
            sparkRenderer.renderMode = ParticleSystemRenderMode.Stretch;
            sparkRenderer.lengthScale = 4f;

            // The point light is added to the ghost root and handed to LightningTrail as
            // flickerLight.
            Light light = ghost.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = 8f;
            light.intensity = 3f;
            trail.flickerLight = light;

            Log.Info("[Chaos Spear VFX] built " + name);
            return ghost;
        }

        // end-of-flight flash + short cyan light
        private static GameObject CreateTeleportFlash(string name, Material baseMaterial)
        {
            Color invisible = new Color(cyan.r, cyan.g, cyan.b, 0f);
            Texture2D ramp = Assets.CreateRamp(new[] {
                invisible, invisible, new Color(cyan.r, cyan.g, cyan.b, 0.4f), cyan, new Color(0.8f, 1f, 1f), Color.white });
            Material material = Tinted(baseMaterial, cyan, ramp, glowTexture);

            GameObject prefab = new GameObject(name);
            GameObject flash = PrefabAPI.InstantiateClone(prefab, name, false);
            Object.Destroy(prefab);

            EffectComponent effect = flash.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = false;

            VFXAttributes attributes = flash.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Medium;

            DestroyOnTimer timer = flash.AddComponent<DestroyOnTimer>();
            // At 0.5 s, the timer outlasts the longest particle (0.22 s) and the light fade (0.25
            // s).
            timer.duration = 0.5f;

            // one lingering cloud: starts white-hot, fades to nothing
            ParticleSystem cloud = CreateParticles("Glow", flash.transform, material)
                .GetComponent<ParticleSystem>();
            // This is one 0.22 s particle sized 3.2 by 9; the EaseInOut curve shrinks it to a 0.1
            // multiplier, so it ends at 0.32 by 0.9.
            ConfigureBurst(cloud, 1, 0.22f);
            ParticleSystem.MainModule glowMain = cloud.main;
            glowMain.startSize3D = true;
            glowMain.startSizeX = 3.2f;
            glowMain.startSizeY = 9f;
            glowMain.startSizeZ = 1f;
            glowMain.startColor = Color.white;
            ParticleSystem.SizeOverLifetimeModule glowSize = cloud.sizeOverLifetime;
            glowSize.enabled = true;
            glowSize.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.EaseInOut(0f, 1f, 1f, 0.1f));
            ParticleSystem.ColorOverLifetimeModule glowColor = cloud.colorOverLifetime;
            glowColor.enabled = true;
            glowColor.color = FadeOut();

            // burst of white rays, the other half of the flash
            ParticleSystem rays = CreateParticles("Rays", flash.transform, material)
                .GetComponent<ParticleSystem>();
            // ConfigureBurst has to run first, because it sets startLifetime to 0.2 and the random
            // 0.12–0.22 s range then overrides it; swapping the order would pin every ray to 0.2
            // s.
            ConfigureBurst(rays, 14, 0.2f);
            ParticleSystem.MainModule rayMain = rays.main;
            rayMain.startLifetime = new ParticleSystem.MinMaxCurve(0.12f, 0.22f);
            rayMain.startSize3D = true;
            rayMain.startSizeX = new ParticleSystem.MinMaxCurve(0.15f, 0.3f); // ray thickness
            rayMain.startSizeY = new ParticleSystem.MinMaxCurve(4f, 9f);      // ray length
            rayMain.startSizeZ = 1f;
            rayMain.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            rayMain.startColor = new ParticleSystem.MinMaxGradient(Color.white, cyan);
            ParticleSystem.ColorOverLifetimeModule rayColor = rays.colorOverLifetime;
            rayColor.enabled = true;
            rayColor.color = FadeOut();

            Light light = flash.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = cyan;
            light.range = 14f;
            light.intensity = 5f;
            FadeLight fade = flash.AddComponent<FadeLight>();
            fade.duration = 0.25f;

            Log.Info("[Chaos Spear VFX] built " + name);
            return flash;
        }

        // one-shot particle burst: `count` particles at t=0, nothing after
        internal static void ConfigureBurst(ParticleSystem particles, int count, float lifetime)
        {
            ParticleSystem.MainModule main = particles.main;
            main.loop = false;
            main.duration = 0.3f;
            main.startLifetime = lifetime;
            main.startSpeed = 0f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = Mathf.Max(count, 1);

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = false;
        }

        /// <summary>
        /// The color keys are white at both ends, so only alpha changes, going from 1 to 0.8 at 40%
        /// and to 0 at the end; for the 0.22 s flash cloud, alpha is 0.8 at 0.088 s and about 0.67
        /// at 0.11 s.
        /// </summary>
        internal static ParticleSystem.MinMaxGradient FadeOut()
        {
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[] {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.8f, 0.4f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            return new ParticleSystem.MinMaxGradient(gradient);
        }

        /// <summary>
        /// Hierarchy scaling lets the parent transform's scale resize the particles, and
        /// playOnAwake starts them as soon as the clone is instantiated. The renderer defaults to
        /// Billboard, and callers such as the sparks builder change it afterwards, which is why the
        /// GameObject is returned rather than the ParticleSystem.
        /// </summary>
        internal static GameObject CreateParticles(string name, Transform parent, Material material)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent, false);

            ParticleSystem.MainModule main = obj.AddComponent<ParticleSystem>().main;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.playOnAwake = true;

            ParticleSystemRenderer renderer = obj.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = ShadowCastingMode.Off;

            return obj;
        }

        // soft-edged white blob, tinted per effect by the Cloud Remap ramp
        private static Texture2D CreateGlowTexture()
        {
            // This maps each pixel center to the -1..1 range and sets v = 1 - r, clamped, then
            // v²(1.5 - 0.5v); for example, r = 0.5 gives 0.25 × 1.25 = 0.3125, and pixels beyond r
            // = 1, in the corners, are 0.
            const int size = 64;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float nx = (x + 0.5f) / size * 2f - 1f;
                    float ny = (y + 0.5f) / size * 2f - 1f;
                    float r = Mathf.Sqrt(nx * nx + ny * ny);
                    float v = Mathf.Clamp01(1f - r);
                    v = v * v * (1.5f - 0.5f * v);
                    // RGB and alpha get the same value, so the blob is white whose brightness
                    // follows its alpha.
                    texture.SetPixel(x, y, new Color(v, v, v, v));
                }
            }
            // Apply uploads the SetPixel changes; without it, the texture would not show them.
            texture.Apply();
            return texture;
        }

        // vertical falloff across a beam quad: hot core, soft edges
        private static Texture2D CreateBeamTexture()
        {
            // Every row uses a Gaussian, exp(-6ny²), that is constant along x, so stretching the
            // texture along a line leaves the falloff unchanged; for example, ny = 0.5 gives
            // exp(-1.5) ≈ 0.22, and the edge rows come out near 0.003.
            const int size = 64;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < size; y++)
            {
                float ny = (y + 0.5f) / size * 2f - 1f;
                float v = Mathf.Exp(-ny * ny * 6f);
                for (int x = 0; x < size; x++)
                {
                    texture.SetPixel(x, y, new Color(v, v, v, v));
                }
            }
            texture.Apply();
            return texture;
        }
    }
}
