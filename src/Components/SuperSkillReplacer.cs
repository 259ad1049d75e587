/*
 * Swaps a body's four skills for upgraded versions while it is in the super form and takes them
 * back when it leaves. Start subscribes FormChanged to the body's FormComponent, or removes the
 * component if there is none, and OnDestroy unsubscribes. On a form change only the object with
 * effective authority applies the overrides and recolours the homing reticle. SkillHelper touches
 * a slot only when its base skill is the expected default, so slots holding other skills stay as
 * they are.
 */
using ShadowTheHedgehog.Modules.Survivors;
using HedgehogUtils.Boost;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using ShadowTheHedgehog.Modules;
using Assets = ShadowTheHedgehog.Modules.Assets;
using HedgehogUtils.Forms;
using HedgehogUtils.Forms.SkillDefs;
using HedgehogUtils.Boost.SkillDefs;
using ShadowTheHedgehog.Modules.SkillDefs;

namespace ShadowTheHedgehog.Components
{
    public class SuperSkillReplacer : MonoBehaviour
    {
        private FormComponent formComponent;
        private CharacterBody body;
        
        // super replaced skills
        public static RequiresFormMeleeSkillDef melee;
        /// <summary>
        /// Read at each form change and passed unchanged to the slots as the override skills.
        /// </summary>
        public static RequiresFormSkillDef sonicBoom;
        public static RequiresFormBoostSkillDef boost;
        public static RequiresFormSkillDef grandSlam;
        public void Start()
        {
            formComponent = GetComponent<FormComponent>();
            if (formComponent)
            {
                body = GetComponent<CharacterBody>();
                formComponent.OnFormChanged += FormChanged;
            }
            else Destroy(this);
        }

        public void OnDestroy()
        {
            if (formComponent) formComponent.OnFormChanged -= FormChanged;
        }
        
        public void FormChanged(FormDef previous, FormDef active)
        {
            // Overrides are changed only where this object has effective authority; everywhere
            // else the change is ignored.
            if (!Util.HasEffectiveAuthority(gameObject)) return;
            HomingTracker homingTracker = GetComponent<HomingTracker>();
            
            // Entering super applies the overrides and leaving it removes them; a change between
            // two other forms does neither.
            if (active == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef)
            {
                SkillOverrides();
                
                // change color of reticle
                if (homingTracker)
                {
                    homingTracker.SetColors(new Color(1, 0.9f, 0), new Color(1, 0.6f, 0.4f));
                }
            }
            else if (previous == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef)
            {
                SkillOverrides(false);
                // reset reticle color
                if (homingTracker)
                    homingTracker.SetColors(HomingTracker.reticleColor, HomingTracker.reticleColor2);
            }
        }

        // the special is replaced by the super grand slam whether it is grand slam or uninhibited
        public void SkillOverrides(bool set = true)
        {
            if (!body.skillLocator) return; // idk maybe a modded survivor?
            
            // melee
            SkillHelper(this, body.skillLocator.primary, ShadowTheHedgehogCharacter.primarySkillDef, melee, set);
            // sonic boom
            SkillHelper(this, body.skillLocator.secondary, ShadowTheHedgehogCharacter.sonicBoomSkillDef, sonicBoom, set);
            // boost
            SkillHelper(this, body.skillLocator.utility, ShadowTheHedgehogCharacter.boostSkillDef, boost, set);

            // grand slam, uninhibited
            if (!SkillHelper(this, body.skillLocator.special, ShadowTheHedgehogCharacter.grandSlamSkillDef, grandSlam, set))
                SkillHelper(this, body.skillLocator.special, ShadowTheHedgehogCharacter.uninhibitedSkillDef, grandSlam, set);
        }

        /// <summary>
        /// Shorthand that always sets the override.
        /// </summary>
        public static bool SkillHelper(object source, GenericSkill slot, SkillDef original, SkillDef upgrade)
        {
            return SkillHelper(source, slot, original, upgrade, true);
        }

        /// <summary>
        /// Matches on baseSkill, the slot's default skill, not on any active override, and returns
        /// whether it matched. Unsetting needs the same source and upgrade used to set it, which
        /// SkillOverrides keeps by passing this component each time.
        /// </summary>
        public static bool SkillHelper(object source, GenericSkill slot, SkillDef original, SkillDef upgrade, bool set)
        {
            if (slot && slot.baseSkill == original)
            {
                if (set) slot.SetSkillOverride(source, upgrade, GenericSkill.SkillOverridePriority.Upgrade);
                else slot.UnsetSkillOverride(source, upgrade, GenericSkill.SkillOverridePriority.Upgrade);
                return true;
            }
            return false;
        }
    }
}
