// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.UI;

namespace HedgehogUtils
{
    [BepInPlugin("com.ds_gaming.HedgehogUtils", "HedgehogUtils", "1.0.0")]
    public class HedgehogUtilsPlugin : BaseUnityPlugin
    {
        static bool initialized;
        void Awake() => Init();

        // Registers the library's content with the game once; also reached from SuperFormDef's static init.
        public static void Init()
        {
            if (initialized) return;
            initialized = true;
            ContentManager.collectContentPackProviders += add => add(new Provider());
            RoR2Application.onLoad += Forms.Forms.AddFormComponents;
        }

        class Provider : IContentPackProvider
        {
            public string identifier => "com.ds_gaming.HedgehogUtils";
            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                var pack = new ContentPack { identifier = identifier };
                pack.buffDefs.Add(new[] { Buffs.launchedBuff });
                pack.entityStateTypes.Add(new[] { typeof(Boost.EntityStates.Boost), typeof(Boost.EntityStates.BoostIdle), typeof(Boost.EntityStates.Brake),
                    typeof(Launch.Launched), typeof(Miscellaneous.Death), typeof(Forms.EntityStates.TransformationBase) });
                ContentPack.Copy(pack, args.output);
                yield break;
            }
            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
        }
    }

    public static class Buffs
    {
        public static BuffDef launchedBuff = Make("bdHedgehogLaunched");
        static BuffDef Make(string name)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            b.canStack = false;
            return b;
        }
    }

    public static class Config
    {
        static readonly ConfigFile file = new ConfigFile("BepInEx/config/com.ds_gaming.HedgehogUtils.cfg", true);
        public static ConfigEntry<float> BoostMeterLocationX() => file.Bind("Boost", "Boost Meter Location X", 90f, "Horizontal position of the boost meter");
        public static ConfigEntry<float> BoostMeterLocationY() => file.Bind("Boost", "Boost Meter Location Y", -50f, "Vertical position of the boost meter");
    }

    // Art is not here: blank placeholders, parented under the asset root so they never run.
    public static class Assets
    {
        public static GameObject lockOnIndicator = Prefab("LockOnIndicator", typeof(Miscellaneous.LockOnIndicator));
        public static GameObject superFormAura = Prefab("SuperFormAura");
        public static GameObject superFormWarning = Prefab("SuperFormWarning", typeof(ParticleSystem));
        public static GameObject boostHUD = BoostHUDPrefab();
        public static Material superFormOverlay = new Material(Shader.Find("Standard")) { name = "matSuperFormOverlay" };
        public static Material superFormGlowingMaterial = new Material(Shader.Find("Standard")) { name = "matSuperFormGlow" };

        static GameObject Prefab(string name, params System.Type[] components) => Child(name, EngineLoop.AssetRoot.transform, false, components);

        static GameObject Child(string name, Transform parent, bool ui, params System.Type[] components)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        static GameObject BoostHUDPrefab()
        {
            var root = Child("BoostMeter", EngineLoop.AssetRoot.transform, true, typeof(Boost.BoostHUD));
            var bg = Child("Background", root.transform, true, typeof(Image));
            var fill = Child("Fill", bg.transform, true, typeof(Image));
            root.GetComponent<Boost.BoostHUD>().fill = fill.GetComponent<Image>();
            return root;
        }
    }

    public static class Helpers
    {
        public static string SuperFormText(string text) => "<color=#FFE600>" + text + "</color>";
        public static string ScepterDescription(string text) => "\n\n<color=#D299FF>SCEPTER: " + text + "</color>";

        // A body flies when its active form grants flight and it is off the ground.
        public static bool Flying(GameObject gameObject)
        {
            if (!gameObject) return false;
            var form = gameObject.GetComponent<Forms.FormComponent>();
            var motor = gameObject.GetComponent<CharacterMotor>();
            return form && form.activeForm && form.activeForm.flight && motor && !motor.isGrounded;
        }

        public static Material FresnelEmission(Material material, Texture ramp, Texture mask, float power, float boost)
        {
            var m = new Material(material) { name = material.name + "Fresnel" };
            m.EnableKeyword("FRESNEL_EMISSION");
            m.SetTexture("_FresnelRamp", ramp);
            m.SetTexture("_FresnelMask", mask);
            m.SetFloat("_FresnelPower", power);
            m.SetFloat("_FresnelBoost", boost);
            return m;
        }

        public static Material MetalFresnel(Material material, Texture mask, float power, float boost)
        {
            var m = FresnelEmission(material, null, mask, power, boost);
            m.EnableKeyword("METAL_FRESNEL");
            return m;
        }
    }
}
