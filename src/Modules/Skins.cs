using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    public static class Skins
    {
        // The renderer infos are copied, so a skin can change its own entries.
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }

        // Mesh i goes on renderer i; an empty name leaves that renderer's mesh alone.
        public static SkinDef.MeshReplacement[] GetMeshReplacementsFromObject(CharacterModel.RendererInfo[] rendererInfos, params string[] meshes)
        {
            List<SkinDef.MeshReplacement> meshReplacements = new List<SkinDef.MeshReplacement>();
            for (int i = 0; i < rendererInfos.Length && i < meshes.Length; i++)
            {
                if (string.IsNullOrEmpty(meshes[i])) continue;
                // The body's own mesh is ShadowModel.mesh, which later code recognises by reference.
                Mesh mesh = ShadowModel.mesh && ShadowModel.mesh.name == meshes[i] ? ShadowModel.mesh : Assets.mainAssetBundle.LoadAsset<Mesh>(meshes[i]);
                meshReplacements.Add(new SkinDef.MeshReplacement { renderer = rendererInfos[i].renderer, mesh = mesh });
            }
            return meshReplacements.ToArray();
        }
    }
}
