/*
 * Opens Shadow's asset bundle from a resource embedded in the assembly and builds his effects and
 * prefabs from it into static fields for other code to read. Initialize must run before those
 * fields are used. If the bundle cannot be opened, it logs an error and leaves them null. Each
 * effect goes through LoadEffect, which clones the prefab through LoadPrefab, converts it to the
 * game's standard shader, recolours it to chaosRed if asked and registers an EffectDef with
 * Content. Auras and indicators stop after LoadPrefab and get no EffectDef.
 */
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using ShadowTheHedgehog.Components;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    public static class Assets
    {
        public static AssetBundle mainAssetBundle;
        private const string assetBundleName = "shadowassetbundle";
        // Kept open: a bundle loaded from a stream reads from it for as long as it is in use.
        private static Stream assetBundleStream;

        public static GameObject chaosControlEffect;
        public static GameObject chaosModeActivateEffect;
        public static GameObject chaosBlastChargeEffect;
        public static GameObject chaosBlastExplosionEffect;
        public static GameObject chaosBlastAreaIndicator;
        public static GameObject chaosModeAuraEffect;
        public static GameObject uninhibitedTransformEffect;
        public static GameObject timeStopWaveEffect;

        public static GameObject sonicBoomKickEffect;
        public static GameObject sonicBoomImpactEffect;
        public static GameObject crossSlashImpactEffect;

        public static GameObject boostAuraEffect;
        public static GameObject powerBoostAuraEffect;
        public static GameObject superBoostAuraEffect;
        public static GameObject boostFlashEffect;
        public static GameObject powerBoostFlashEffect;
        public static GameObject superBoostFlashEffect;
        public static Material PowerBoostOverlay;

        public static GameObject homingIndicatorPrefab;
        public static Mesh superSonicMesh;

        public static readonly Color chaosRed = new Color(0.95f, 0.08f, 0.08f);
        private const string impactSound = "Play_sonicthehedgehog_sonic_boom_explode";

        public static void Initialize()
        {
            // The bundle is opened at most once. A second Initialize reuses it and only reloads
            // the assets.
            if (!mainAssetBundle)
            {
                assetBundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assetBundleName);
                // A missing resource gives a null stream, which becomes a null bundle for the
                // check below instead of being passed to LoadFromStream.
                mainAssetBundle = assetBundleStream != null ? AssetBundle.LoadFromStream(assetBundleStream) : null;
            }
            if (!mainAssetBundle)
            {
                Log.Error("Failed to load the asset bundle " + assetBundleName + ", Shadow has no assets");
                return;
            }

            superSonicMesh = mainAssetBundle.LoadAsset<Mesh>("SuperSonicMesh");
            // The overlay tints the game's burning material rather than a bundle asset. Because
            // the recolour works on a copy, the game's own material stays as it was.
            PowerBoostOverlay = RecolorMaterialToChaosRed(LegacyResourcesAPI.Load<Material>("Materials/matOnFire"));
            PowerBoostOverlay.name = "matShadowPowerBoostOverlay";

            chaosControlEffect = LoadEffect("ChaosControlEffect", 1f, true);
            chaosModeActivateEffect = LoadEffect("ChaosModeActivateEffect", 1.5f, true);
            chaosBlastChargeEffect = LoadEffect("ChaosBlastChargeEffect", 1.5f, true);
            chaosBlastExplosionEffect = LoadEffect("ChaosBlastExplosionEffect", 2f, true);
            uninhibitedTransformEffect = LoadEffect("UninhibitedTransformEffect", 2f, true);
            timeStopWaveEffect = LoadEffect("TimeStopWaveEffect", 1.5f, false);
            sonicBoomKickEffect = LoadEffect("SonicBoomKickEffect", 1f, true);
            sonicBoomImpactEffect = LoadEffect("SonicBoomImpactEffect", 1f, true);
            crossSlashImpactEffect = LoadEffect("CrossSlashImpactEffect", 1f, false);
            // The impact effects play the explosion sound when they start. The null check skips an
            // effect whose prefab failed to load.
            foreach (GameObject impact in new[] { sonicBoomImpactEffect, crossSlashImpactEffect })
                if (impact) impact.AddComponent<SoundOnStart>().soundString = impactSound;
            boostFlashEffect = LoadEffect("BoostFlashEffect", 1f, false);
            powerBoostFlashEffect = LoadEffect("PowerBoostFlashEffect", 1f, true);
            superBoostFlashEffect = LoadEffect("SuperBoostFlashEffect", 1f, false);

            // These are plain prefabs: no EffectComponent, no timer and no EffectDef are added.
            chaosBlastAreaIndicator = LoadPrefab("ChaosBlastAreaIndicator", true);
            chaosModeAuraEffect = LoadPrefab("ChaosModeAuraEffect", true);
            boostAuraEffect = LoadPrefab("BoostAuraEffect", false);
            powerBoostAuraEffect = LoadPrefab("PowerBoostAuraEffect", true);
            superBoostAuraEffect = LoadPrefab("SuperBoostAuraEffect", false);
            homingIndicatorPrefab = LoadPrefab("HomingIndicator", false);
        }

        // A copy of the bundle prefab that is instantiated directly, not spawned through the EffectManager.
        private static GameObject LoadPrefab(string name, bool red)
        {
            GameObject source = mainAssetBundle.LoadAsset<GameObject>(name);
            if (!source)
            {
                Log.Error("Failed to load prefab: " + name);
                return null;
            }
            // The clone's name is "Shadow" plus the bundle name, e.g. "ShadowBoostAuraEffect". The
            // false argument leaves it out of network registration.
            GameObject prefab = PrefabAPI.InstantiateClone(source, "Shadow" + name, false);
            ConvertAllRenderersToHopooShader(prefab);
            // The shader conversion runs first, so the red recolour copies materials that are
            // already converted.
            if (red) RecolorToChaosRed(prefab);
            return prefab;
        }

        // An effect the EffectManager spawns: EffectComponent, no pooling, removed after its duration, registered.
        private static GameObject LoadEffect(string name, float duration, bool red)
        {
            GameObject effect = LoadPrefab(name, red);
            if (!effect) return null;
            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            // An EffectComponent or VFXAttributes already on the bundle prefab is reused, and only
            // its fields are overwritten.
            if (!effectComponent) effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.applyScale = true;
            effectComponent.soundName = "";
            VFXAttributes vfx = effect.GetComponent<VFXAttributes>();
            if (!vfx) vfx = effect.AddComponent<VFXAttributes>();
            vfx.DoNotPool = true;
            // A timer already on the prefab keeps its own duration, so the duration argument
            // applies only to a new timer.
            if (!effect.GetComponent<DestroyOnTimer>()) effect.AddComponent<DestroyOnTimer>().duration = duration;
            RegisterEffect(effect);
            return effect;
        }

        public static void RegisterEffect(GameObject effect)
        {
            // Content skips a prefab that already has an EffectDef, so registering it twice still
            // yields one def.
            Content.AddEffectDef(effect);
        }

        // The game's crosshair prefab of that short name, e.g. "Standard".
        public static GameObject LoadCrosshair(string crosshairName)
        {
            // For "Standard" this loads "Prefabs/Crosshair/StandardCrosshair".
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        // A 256 x 1 ramp through the given colours, stops evenly spaced from left to right.
        public static Texture2D CreateRamp(Color[] colors)
        {
            const int width = 256;
            Texture2D ramp = new Texture2D(width, 1, TextureFormat.RGBA32, false);
            // With Clamp, sampling past either end returns the end colours instead of wrapping
            // around.
            ramp.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < width; x++)
            {
                // Each pixel maps to a fractional stop index. With three colours, x = 128 gives
                // 128/255 × 2 ≈ 1.004, which is stop 1 blended about 0.4% toward colour 2.
                float position = colors.Length > 1 ? x / (float)(width - 1) * (colors.Length - 1) : 0f;
                int stop = Mathf.Min((int)position, colors.Length - 1);
                // Only the last pixel lands exactly on the final stop (x = 255 gives 2 with three
                // colours); it has no next colour and is used as it is. With one colour, every
                // pixel gets it.
                Color color = stop + 1 < colors.Length ? Color.Lerp(colors[stop], colors[stop + 1], position - stop) : colors[stop];
                ramp.SetPixel(x, 0, color);
            }
            // Apply uploads the SetPixel writes to the GPU; without it the texture would render
            // its initial contents.
            ramp.Apply();
            return ramp;
        }

        public static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            if (!objectToConvert) return;
            // The true argument includes inactive children, so renderers on disabled parts are
            // converted too.
            foreach (Renderer renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
            {
                // Each renderer gets its own converted copy, even when several renderers share one
                // material.
                if (renderer && renderer.sharedMaterial) renderer.sharedMaterial = Materials.ConvertToHopoo(renderer.sharedMaterial);
            }
        }

        // A new chaos-red copy of the material; the source is left as it is.
        public static Material RecolorMaterialToChaosRed(Material source)
        {
            if (!source) return null;
            Material material = new Material(source);
            material.name = source.name + "ChaosRed";
            bool tinted = false;
            // Every one of these properties the shader has is tinted while keeping its alpha: a
            // _Color of (1, 1, 1, 0.5) becomes (0.95, 0.08, 0.08, 0.5).
            foreach (string property in new[] { "_TintColor", "_Color", "_EmColor" })
            {
                if (!material.HasProperty(property)) continue;
                Color color = material.GetColor(property);
                material.SetColor(property, new Color(chaosRed.r, chaosRed.g, chaosRed.b, color.a));
                tinted = true;
            }
            // If the shader has none of them, _TintColor is still set, with chaosRed's full alpha.
            if (!tinted) material.SetColor("_TintColor", chaosRed);
            return material;
        }

        // Turns the particles, renderers and lights of the object chaos red, in place.
        public static void RecolorToChaosRed(GameObject target)
        {
            if (!target) return;
            foreach (ParticleSystem particleSystem in target.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particleSystem.main;
                // A single constant colour replaces any gradient or random range. Writing through
                // the main module changes the particle system itself.
                main.startColor = new ParticleSystem.MinMaxGradient(chaosRed);
            }
            foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
            {
                // Each renderer gets a new red copy, so other objects using the same material keep
                // their colours.
                if (renderer.sharedMaterial) renderer.sharedMaterial = RecolorMaterialToChaosRed(renderer.sharedMaterial);
            }
            foreach (Light light in target.GetComponentsInChildren<Light>(true))
            {
                light.color = chaosRed;
            }
        }
    }
}
