/*
 * Makes copies of materials that use the game's standard deferred shader. CreateHopooMaterial
 * loads a bundle material by name, converts it through ConvertToHopoo and caches the result, so
 * later requests for that name share one instance. The shader is looked up once and then reused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    public static class Materials
    {
        private static readonly Dictionary<string, Material> cachedMaterials = new Dictionary<string, Material>();
        private static Shader hotpoo;

        // The bundle material of that name, converted to the game's standard shader; one shared copy per name.
        public static Material CreateHopooMaterial(string materialName)
        {
            if (cachedMaterials.TryGetValue(materialName, out Material cached)) return cached;
            Material source = Assets.mainAssetBundle ? Assets.mainAssetBundle.LoadAsset<Material>(materialName) : null;
            if (!source)
            {
                Log.Error("Failed to load material: " + materialName + " - Check to see that the material in your Unity project matches this name");
                // This placeholder is not cached, so the next request for that name tries the
                // bundle again.
                return new Material(HotpooShader());
            }
            Material material = ConvertToHopoo(source);
            cachedMaterials[materialName] = material;
            return material;
        }

        internal static Material ConvertToHopoo(Material source)
        {
            Material material = new Material(source);
            material.name = source.name;
            material.shader = HotpooShader();
            // The standard shader names its emission properties differently from Unity's.
            if (source.HasProperty("_EmissionColor")) material.SetColor("_EmColor", source.GetColor("_EmissionColor"));
            return material;
        }

        private static Shader HotpooShader()
        {
            // A failed lookup leaves hotpoo null, so the next call searches again.
            if (!hotpoo) hotpoo = Shader.Find("Hopoo Games/Deferred/Standard");
            return hotpoo;
        }

        public static Material Specular(Material material, float strength)
        {
            // Changes the material in place and returns it, so it can wrap a CreateHopooMaterial
            // call. On a cached material, this change reaches every user of that name.
            material.SetFloat("_SpecularStrength", strength);
            return material;
        }
    }
}
