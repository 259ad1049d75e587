// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }

        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public UnlockableDef unlockableDef;

        /// <summary>
        /// Only renderer materials and meshes are applied; the game's SkinDef also switches game
        /// object activations and replaces minion skins and projectile ghosts, which this stub has
        /// no fields for.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            var model = modelObject.GetComponent<CharacterModel>();
            if (rendererInfos != null && model)
            {
                var infos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
                for (int i = 0; i < infos.Length; i++)
                {
                    infos[i].renderer = Remap(infos[i].renderer, modelObject.transform);
                    if (infos[i].renderer && infos[i].defaultMaterial) infos[i].renderer.sharedMaterial = infos[i].defaultMaterial;
                }
                model.baseRendererInfos = infos;
            }
            if (meshReplacements == null) return;
            foreach (var m in meshReplacements)
            {
                var r = Remap(m.renderer, modelObject.transform);
                if (!r) continue;
                if (r is SkinnedMeshRenderer smr) smr.sharedMesh = m.mesh;
                else { var mf = r.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = m.mesh; }
            }
        }

        Renderer Remap(Renderer r, Transform model)
        {
            if (!r || !rootObject || r.transform.IsChildOf(model)) return r;
            var names = new List<string>();
            var t = r.transform;
            while (t && t != rootObject.transform) { names.Insert(0, t.name); t = t.parent; }
            if (!t) return r;
            var target = model;
            foreach (var n in names) { target = target.Find(n); if (!target) return null; }
            return (Renderer)target.GetComponent(r.GetType());
        }
    }
}
