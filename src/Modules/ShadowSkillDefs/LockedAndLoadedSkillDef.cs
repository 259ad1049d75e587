/*
 * Picks the skill icon from the gun that a gun controller on the skill's object reports, and
 * blocks execution until that controller's redraw time has passed.
 */
using ShadowTheHedgehog.Components;
using HedgehogUtils.Forms;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ShadowTheHedgehog.Modules.ShadowSkillDefs {
    public class LockedAndLoadedSkillDef : SkillDef {
        public override Sprite GetCurrentIcon(GenericSkill skillSlot) {
            var controller = skillSlot ? skillSlot.GetComponent<ShadowGunController>() : null;
            if (controller && Guns.all != null) {
                var gun = controller.IconGun;
                // In the super form the gun's super icon is used when it is set; otherwise its
                // normal icon.
                var icon = IsSuper(skillSlot) && gun.superIcon ? gun.superIcon : gun.icon;
                // If the chosen icon is unset, it falls back to the skill def's own icon.
                if (icon) return icon;
            }
            return base.GetCurrentIcon(skillSlot);
        }

        static bool IsSuper(GenericSkill skillSlot) {
            var form = skillSlot && skillSlot.characterBody ? skillSlot.characterBody.GetComponent<FormComponent>() : null;
            return form && form.activeForm == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
        }

        public override bool CanExecute(GenericSkill skillSlot) {
            var controller = skillSlot ? skillSlot.GetComponent<ShadowGunController>() : null;
            // This is compared against Time.time, so redrawBlockedUntil holds an absolute game
            // time, not a duration.
            if (controller && Time.time < controller.redrawBlockedUntil) return false;
            return base.CanExecute(skillSlot);
        }
    }
}
