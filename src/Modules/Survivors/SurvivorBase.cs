/*
 * Base for characters that are also selectable survivors. InitializeCharacter does its work only
 * when the enable config is absent or true, and then sets up unlockables, the body and model, and
 * the survivor registration in that order. Building the body and model also builds a display
 * prefab, which registration then uses with the body prefab. The static RegisterNewSurvivor
 * overloads fill a SurvivorDef from the prefabs and a token prefix and add it to content, while
 * the preview helpers wire the display prefab's character-select preview controller to skills and
 * skins.
 */
using ShadowTheHedgehog.Modules.Characters;
using ShadowTheHedgehog.Modules.Survivors;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;
using ShadowTheHedgehog.Components;
using System;
using BepInEx.Configuration;

namespace ShadowTheHedgehog.Modules.Survivors
{
    internal abstract class SurvivorBase : CharacterBase
    {
        public abstract string survivorTokenPrefix { get; }

        public virtual GameObject displayPrefab { get; set; }

        public virtual ConfigEntry<bool> characterEnabledConfig { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }

        public override void InitializeCharacter()
        {
            // A null config means there is no toggle, so the character is always initialized.
            if (characterEnabledConfig == null || characterEnabledConfig.Value)
            {
                InitializeUnlockables();

                base.InitializeCharacter();

                //for registering a survivor separate from registering a body
                InitializeSurvivor();
            }
        }

        protected override void InitializeCharacterBodyAndModel()
        {
            base.InitializeCharacterBodyAndModel();
            // The display prefab is made from bodyPrefab, so this must come after the base call
            // that builds the body.
            InitializeDisplayPrefab();
        }

        protected virtual void InitializeSurvivor()
        {
            // Every survivor from this base gets this fixed red primary colour unless the method
            // is overridden.
            RegisterNewSurvivor(bodyPrefab, displayPrefab, new Color(0.85f, 0.1f, 0.1f), survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
        }

        protected virtual void InitializeDisplayPrefab()
        {
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBodyName + "Display", bodyPrefab, bodyInfo, prefabBodyName + "Display");
            displayPrefab.AddComponent<MenuSound>();
        }

        public virtual void InitializeUnlockables()
        {

        }

        /// <summary>
        /// Overloads without an unlockable pass null, and those without a sort position use 100.
        /// </summary>
        public static void RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix)
        {
            RegisterNewSurvivor(bodyPrefab, displayPrefab, charColor, tokenPrefix, null, 100f);
        }
        public static void RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, float sortPosition)
        {
            RegisterNewSurvivor(bodyPrefab, displayPrefab, charColor, tokenPrefix, null, sortPosition);
        }

        public static void RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef)
        {
            RegisterNewSurvivor(bodyPrefab, displayPrefab, charColor, tokenPrefix, unlockableDef, 100f);
        }
        public static void RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef newSurvivor = ScriptableObject.CreateInstance<SurvivorDef>();
            newSurvivor.bodyPrefab = bodyPrefab;
            newSurvivor.displayPrefab = displayPrefab;
            newSurvivor.primaryColor = charColor;
            // For example, a body prefab named ShadowBody gives the cached name Shadow; every
            // occurrence of Body is removed, not just a trailing one.
            newSurvivor.cachedName = bodyPrefab.name.Replace("Body", "");
            // Tokens are the prefix with fixed suffixes appended, so the prefix must carry any
            // separator: a prefix X_ gives X_NAME.
            newSurvivor.displayNameToken = tokenPrefix + "NAME";
            newSurvivor.descriptionToken = tokenPrefix + "DESCRIPTION";
            newSurvivor.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            newSurvivor.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            newSurvivor.desiredSortPosition = sortPosition;
            newSurvivor.unlockableDef = unlockableDef;

            Content.AddSurvivorDef(newSurvivor);
        }

        protected virtual void AddCssPreviewSkill(int indexFromEditor, SkillFamily skillFamily, SkillDef skillDef)
        {
            var component = displayPrefab.GetComponent<CharacterSelectSurvivorPreviewDisplayController>();
            // A missing preview controller is logged and skipped rather than thrown.
            if (!component)
            {
                Log.Error("trying to add skillChangeResponse to null CharacterSelectSurvivorPreviewDisplayController.\nMake sure you created one on your Display prefab in editor");
                return;
            }
            // indexFromEditor must name a slot that already exists in the controller's response
            // array set up on the prefab; these helpers only fill fields, and an index past the
            // end throws.
            component.skillChangeResponses[indexFromEditor].triggerSkillFamily = skillFamily;
            component.skillChangeResponses[indexFromEditor].triggerSkill = skillDef;
        }

        protected virtual void AddCssPreviewSkin(int indexFromEditor, SkinDef skinDef)
        {
            var component = displayPrefab.GetComponent<CharacterSelectSurvivorPreviewDisplayController>();
            if (!component)
            {
                Log.Error("trying to add skinChangeResponse to null CharacterSelectSurvivorPreviewDisplayController.\nMake sure you created one on your Display prefab in editor");
                return;
            }
            component.skinChangeResponses[indexFromEditor].triggerSkin = skinDef;
        }

        protected virtual void FinalizeCSSPreviewDisplayController()
        {
            // Returns quietly when there is no display prefab or preview controller.
            if (!displayPrefab)
                return;
            var cssPreviewController = displayPrefab.GetComponent<CharacterSelectSurvivorPreviewDisplayController>();
            if (!cssPreviewController)
                return;

            cssPreviewController.bodyPrefab = bodyPrefab;

            List<CharacterSelectSurvivorPreviewDisplayController.SkillChangeResponse> skillResponses = new List<CharacterSelectSurvivorPreviewDisplayController.SkillChangeResponse>();
            // Keeps only skill responses whose trigger family was assigned, such as those filled
            // by AddCssPreviewSkill, dropping unfilled slots; skin responses are left unchanged.
            for (int i = 0; i < cssPreviewController.skillChangeResponses.Length; i++)
            {
                if (cssPreviewController.skillChangeResponses[i].triggerSkillFamily != null)
                {
                    skillResponses.Add(cssPreviewController.skillChangeResponses[i]);
                }
            }
            cssPreviewController.skillChangeResponses = skillResponses.ToArray();
        }
    }
}
