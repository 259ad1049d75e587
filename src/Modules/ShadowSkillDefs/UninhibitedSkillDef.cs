/*
 * Extends the chaos special skill with a separate chaos icon, input rules that differ inside and
 * outside chaos mode, and a countdown of seconds until uninhibited is available.
 */
using RoR2;
using ShadowTheHedgehog.Components;
using RoR2.Skills;
using UnityEngine;

namespace ShadowTheHedgehog.Modules.ShadowSkillDefs {
    public class UninhibitedSkillDef : ChaosSpecialSkillDef {
        public Sprite chaosIcon;

        public override Sprite GetCurrentIcon(GenericSkill skillSlot) {
            var body = skillSlot ? skillSlot.characterBody : null;
            // The chaos icon shows only while the body lacks the uninhibited buff and uninhibited
            // is not yet ready; otherwise the base icon applies.
            if (body && !body.HasBuff(Buffs.uninhibitedBuff) &&
                !ChaosModeController.UninhibitedReady(body) && chaosIcon)
                return chaosIcon;
            return base.GetCurrentIcon(skillSlot);
        }

        public override bool CanExecute(GenericSkill skillSlot) {
            var body = skillSlot ? skillSlot.characterBody : null;
            // In chaos mode the skill waits for the controller's completed hold; outside it, only
            // a fresh press of the fourth skill button passes.
            if (body && body.HasBuff(Buffs.chaosModeBuff)) {
                var controller = UninhibitedController.Get(body);
                if (!controller || !controller.HoldComplete) return false;
            } else if (body && body.inputBank && !body.inputBank.skill4.justPressed)
                return false;

            return base.CanExecute(skillSlot);
        }

        public static int SecondsLeft(CharacterBody body) {
            if (!body || !body.HasBuff(Buffs.chaosModeBuff) || body.HasBuff(Buffs.uninhibitedBuff)) return -1;
            var left = StaticValues.uninhibitedRequiredChaosTime - ChaosModeController.ChaosTime(body);
            // Returns -1 when there is nothing to count; for example, required 10 and chaos time
            // 7.2 leave 2.8, which rounds up to 3.
            return left <= 0f ? -1 : Mathf.CeilToInt(left);
        }
    }
}
