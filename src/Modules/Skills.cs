/*
 * Builds a character prefab's skill setup in two passes. CreateSkillFamilies first gives the
 * prefab four fresh GenericSkill components, each holding an empty SkillFamily registered with
 * Content, and points the SkillLocator slots at them. The Add*Skills helpers then append SkillDefs
 * to a slot's family as variants, so they read whatever family the locator holds and must run
 * after CreateSkillFamilies. CreateSkillDef copies every field of a SkillDefInfo onto a new
 * SkillDef or subclass and registers it.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    public static class Skills
    {
        // New, empty skill families on the four skill slots (replacing the cloned body's skills when destroyExisting).
        public static void CreateSkillFamilies(GameObject targetPrefab, bool destroyExisting = true)
        {
            if (destroyExisting)
            {
                // DestroyImmediate removes the old components at once, so the GetComponent calls
                // that follow see only the new ones; passing true also reaches inactive children.
                foreach (GenericSkill existing in targetPrefab.GetComponentsInChildren<GenericSkill>(true)) UnityEngine.Object.DestroyImmediate(existing);
            }
            // The prefab must already carry a SkillLocator, or the slot assignments below throw.
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            skillLocator.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary");
            skillLocator.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary");
            skillLocator.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility");
            skillLocator.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special");
        }

        /// <summary>
        /// Every new GenericSkill goes on the root object; for a prefab named "ShadowBody" and
        /// family "Primary" the family is named "ShadowBodyPrimaryFamily".
        /// </summary>
        private static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.name = targetPrefab.name + familyName + "Family";
            // An empty array rather than null, so AddSkillToFamily can read Length and resize it.
            newFamily.variants = new SkillFamily.Variant[0];
            skill.skillFamily = newFamily;
            Content.AddSkillFamily(newFamily);
            return skill;
        }

        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        // Misc skills (passives) get a skill slot and family of their own.
        public static void AddMiscSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(CreateGenericSkillWithSkillFamily(targetPrefab, "Misc").skillFamily, skillDefs);

        /// <summary>
        /// Each def is added with no unlockable.
        /// </summary>
        private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs) AddSkillToFamily(skillFamily, skillDef, null);
        }

        /// <summary>
        /// Grows the variant array by one per call, so variants keep the order of the calls; the
        /// same def added twice becomes two variants.
        /// </summary>
        public static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef, UnlockableDef unlockableDef = null)
        {
            Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef, unlockableDef = unlockableDef };
        }

        /// <summary>
        /// Shortcut for a plain SkillDef; subclasses such as the melee skill defs use the generic
        /// form.
        /// </summary>
        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // The object name and the skill name both come from skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            // A null keyword list becomes an empty array.
            skillDef.keywordTokens = skillDefInfo.keywordTokens ?? new string[0];
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            // Registered before it is returned, so every def made here is registered even if it
            // never joins a family.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    // Everything a skill def is made from; cloned with MemberwiseClone to make variants.
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        /// <summary>
        /// Stock defaults describe a one-charge skill that uses and recharges one stock at a time.
        /// </summary>
        public int baseMaxStock = 1;
        /// <summary>
        /// Zero unless set.
        /// </summary>
        public float baseRechargeInterval;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        /// <summary>
        /// This one, isCombatSkill and cancelSprintingOnActivation start true; the other flags
        /// start false.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool resetCooldownTimerOnUse;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
    }
}
