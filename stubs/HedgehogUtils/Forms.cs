// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace HedgehogUtils.Forms
{
    public class FormDef : ScriptableObject
    {
        public bool flight;
        public readonly Dictionary<SkinDef, RenderReplacements> renderReplacements = new Dictionary<SkinDef, RenderReplacements>();
    }

    public class RenderReplacements
    {
        public CharacterModel.RendererInfo[] rendererInfo;
        public Mesh[] mesh;
    }

    public static class Forms
    {
        public static void AddSkinForForm(SkinDef skin, RenderReplacements replacements, ref FormDef form)
        {
            if (skin && form) form.renderReplacements[skin] = replacements;
        }

        // Every catalogued body can take a form.
        internal static void AddFormComponents()
        {
            foreach (var body in BodyCatalog.allBodyPrefabs)
                if (body && !body.GetComponent<FormComponent>()) body.AddComponent<FormComponent>();
        }
    }

    // The body's active form; SetForm changes it, swaps the skin's render replacements and tells the listeners.
    public class FormComponent : MonoBehaviour
    {
        public FormDef activeForm { get; private set; }
        public event Action<FormDef, FormDef> OnFormChanged;
        CharacterModel.RendererInfo[] normalRendererInfos;
        Mesh[] normalMeshes;

        public void SetForm(FormDef form)
        {
            if (form == activeForm) return;
            var previous = activeForm;
            activeForm = form;
            ApplyRenderers();
            OnFormChanged?.Invoke(previous, form);
        }

        void ApplyRenderers()
        {
            var body = GetComponent<CharacterBody>();
            var model = body && body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
            if (!model) return;
            var skins = model.GetComponent<ModelSkinController>();
            SkinDef skin = skins && skins.skins != null && skins.currentSkinIndex >= 0 && skins.currentSkinIndex < skins.skins.Length ? skins.skins[skins.currentSkinIndex] : null;
            if (normalRendererInfos == null)
            {
                normalRendererInfos = (CharacterModel.RendererInfo[])model.baseRendererInfos.Clone();
                normalMeshes = Array.ConvertAll(normalRendererInfos, r => r.renderer is SkinnedMeshRenderer s ? s.sharedMesh : null);
            }
            RenderReplacements r = null;
            if (activeForm && skin) activeForm.renderReplacements.TryGetValue(skin, out r);
            model.baseRendererInfos = r?.rendererInfo != null ? (CharacterModel.RendererInfo[])r.rendererInfo.Clone() : (CharacterModel.RendererInfo[])normalRendererInfos.Clone();
            for (int i = 0; i < model.baseRendererInfos.Length; i++)
            {
                var mesh = r?.mesh != null && i < r.mesh.Length && r.mesh[i] ? r.mesh[i] : (i < normalMeshes.Length ? normalMeshes[i] : null);
                if (mesh && model.baseRendererInfos[i].renderer is SkinnedMeshRenderer smr) smr.sharedMesh = mesh;
            }
        }
    }
}

namespace HedgehogUtils.Forms.SuperForm
{
    public static class SuperFormDef
    {
        public static FormDef superFormDef = Create();
        static FormDef Create()
        {
            HedgehogUtilsPlugin.Init();
            var form = ScriptableObject.CreateInstance<FormDef>();
            form.name = "SuperForm";
            form.flight = true;
            return form;
        }
    }
}

namespace HedgehogUtils.Forms.SkillDefs
{
    // Ready only while the body is in requiredForm.
    public class RequiresFormSkillDef : SkillDef
    {
        public FormDef requiredForm;

        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && InForm(skillSlot, requiredForm);

        public static bool InForm(GenericSkill skillSlot, FormDef form)
        {
            var body = skillSlot ? skillSlot.characterBody : null;
            var forms = body ? body.GetComponent<FormComponent>() : null;
            return forms && forms.activeForm == form;
        }
    }
}

namespace HedgehogUtils.Forms.EntityStates
{
    // Holds the body for the transformation, then sets the form.
    public class TransformationBase : BaseState
    {
        public FormDef form;
        public float duration = 1f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) { characterMotor.moveDirection = Vector3.zero; characterMotor.velocity = Vector3.zero; }
            if (fixedAge < duration) return;
            if (NetworkServer.active) { var f = GetComponent<FormComponent>(); if (f) f.SetForm(form); }
            if (isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
