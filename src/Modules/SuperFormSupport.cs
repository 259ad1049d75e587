/*
 * Builds super-form materials for the character's skins and registers each skin with
 * SuperFormDef.superFormDef through Forms.AddSkinForForm. Each registration goes through
 * Replacement, which copies the base renderer infos and swaps only the first renderer's material
 * and mesh. Initialize covers the default and Mephiles skins, while InitializeReskin picks a
 * golden, silver or default super material from an optional texture. Fresnel steps run inside try
 * blocks, so a failed load or helper call is logged and the material built so far is kept.
 * ShadowModel textures and meshes and Assets.superSonicMesh are read here, so they must already be
 * loaded.
 */
using EntityStates;
using HedgehogUtils;
using HedgehogUtils.Forms;
using HedgehogUtils.Forms.SuperForm;
using R2API;
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2BepInExPack;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.Modules
{
    public static class SuperFormSupport
    {
        /// <summary>
        /// new Material wraps the base so the Mephiles changes land on a copy. Unity's truthiness
        /// check skips the textures and emission when mephSuperTexture is null or destroyed,
        /// leaving only the specular setting.
        /// </summary>
        private static Material MephilesSuperMaterial()
        {
            Material material = new Material(Materials.CreateHopooMaterial("matSonic"));
            material.name = "matShadowMephilesSuper";
            if (ShadowModel.mephSuperTexture)
            {
                material.SetTexture("_MainTex", ShadowModel.mephSuperTexture);
                material.SetTexture("_EmTex", ShadowModel.mephSuperTexture);
                material.SetColor("_EmColor", new Color(0.35f, 0.35f, 0.35f, 1f));
                material.SetFloat("_EmPower", 1f);
            }
            material.SetFloat("_SpecularStrength", 0.3f);
            return material;
        }

        private static Material SuperShadowMaterial()
        {
            Material material = Materials.CreateHopooMaterial("matSuperSonic");
            material.SetFloat("_SpecularStrength", 0.3f);
            try
            {
                // WaitForCompletion blocks until the ramp texture loads. If this load, the mask
                // load or the fresnel helper throws, material stays the plain version with
                // specular strength 0.3.
                var voidSurvivorRamp = Addressables.LoadAssetAsync<Texture>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.texRampVoidSurvivorCorrupted3_png).WaitForCompletion();
                var fresnelMask = ShadowModel.LoadTexture("texSuperShadowFresnelMask.png");
                material = HedgehogUtils.Helpers.FresnelEmission(material, voidSurvivorRamp, fresnelMask, 0.2f, 4f);
            }
            catch (Exception e) { Log.Error("[Shadow] super fresnel: " + e); }
            return material;
        }

        private static HedgehogUtils.Forms.RenderReplacements Replacement(CharacterModel.RendererInfo[] baseRendererInfos, Material material, Mesh mesh)
        {
            // Clone makes a shallow array copy, and RendererInfo is a struct, so editing element 0
            // leaves the caller's array unchanged. meshes matches its length with every slot null
            // except index 0, and an empty input yields two empty arrays.
            CharacterModel.RendererInfo[] rendererInfo = (CharacterModel.RendererInfo[])baseRendererInfos.Clone();
            Mesh[] meshes = new Mesh[rendererInfo.Length];
            if (rendererInfo.Length > 0)
            {
                rendererInfo[0].defaultMaterial = material;
                meshes[0] = mesh;
            }
            return new HedgehogUtils.Forms.RenderReplacements
            {
                rendererInfo = rendererInfo,
                mesh = meshes
            };
        }

        public static void Initialize(SkinDef defaultSkin, SkinDef mephilesSkin, CharacterModel.RendererInfo[] baseRendererInfos)
        {
            Forms.AddSkinForForm(defaultSkin, Replacement(baseRendererInfos, SuperShadowMaterial(), Assets.superSonicMesh), ref SuperFormDef.superFormDef);
            Forms.AddSkinForForm(mephilesSkin, Replacement(baseRendererInfos, MephilesSuperMaterial(), ShadowModel.mephMesh), ref SuperFormDef.superFormDef);
        }

        // Golden / silver reskin support. With a texture the super material is a gold or silver
        // variant built from it, otherwise the default super material is used; a given mesh
        // replaces the normal super mesh.
        public static void InitializeReskin(SkinDef skin, CharacterModel.RendererInfo[] baseRendererInfos,
            Texture2D superTexture = null, Mesh mesh = null, bool golden = false)
        {
            // Unity's implicit bool on the texture picks a textured variant only when a texture is
            // given. golden then chooses gold over silver, and without a texture golden has no
            // effect.
            Material material = superTexture
                ? (golden ? GoldenSuperMaterial(superTexture) : SilverSuperMaterial(superTexture))
                : SuperShadowMaterial();
            Forms.AddSkinForForm(skin, Replacement(baseRendererInfos, material,
                mesh ? mesh : Assets.superSonicMesh), ref SuperFormDef.superFormDef);
        }

        private static Material GoldenSuperMaterial(Texture2D texture)
        {
            Material material = new Material(Materials.CreateHopooMaterial("matSuperSonic"));
            material.name = "matShadowGoldenSuper";
            material.SetTexture("_MainTex", texture);
            // Each emission slot is written only if the shader declares it, so both _EmTex and
            // _EmissionMap receive the texture when present.
            if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", texture);
            if (material.HasProperty("_EmissionMap")) material.SetTexture("_EmissionMap", texture);
            material.SetFloat("_SpecularStrength", 0.3f);
            try
            {
                var voidSurvivorRamp = Addressables.LoadAssetAsync<Texture>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.texRampVoidSurvivorCorrupted3_png).WaitForCompletion();
                // This uses the same ramp and the same 0.2 and 4 values as SuperShadowMaterial but
                // a different fresnel mask texture.
                var fresnelMask = ShadowModel.LoadTexture("texTeriosFresnelMask.png");
                material = HedgehogUtils.Helpers.FresnelEmission(material, voidSurvivorRamp, fresnelMask, 0.2f, 4f);
            }
            catch (Exception e) { Log.Error("[Shadow] golden super fresnel: " + e); }
            return material;
        }

        private static Material SilverSuperMaterial(Texture2D texture)
        {
            Material material = new Material(Materials.CreateHopooMaterial("matSuperSonic"));
            material.name = "matShadowSilverSuper";
            material.SetTexture("_MainTex", texture);
            if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", texture);
            if (material.HasProperty("_EmissionMap")) material.SetTexture("_EmissionMap", texture);
            // Silver uses a higher specular strength, 0.45 against 0.3 elsewhere, and applies
            // MetalFresnel with only a mask, loading no ramp texture.
            material.SetFloat("_SpecularStrength", 0.45f);
            try
            {
                var fresnelMask = ShadowModel.LoadTexture("texSuperShadowFresnelMask.png");
                material = HedgehogUtils.Helpers.MetalFresnel(material, fresnelMask, 0.2f, 4f);
            }
            catch (Exception e) { Log.Error("[Shadow] silver super fresnel: " + e); }
            return material;
        }
    }
}
