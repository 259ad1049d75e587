/*
 * Routes a Special press: leaving Uninhibited if it is active, entering it if ChaosModeController
 * reports it ready, activating chaos mode if that buff is missing, and otherwise returning to
 * main.
 */
using EntityStates;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class UninhibitedSpecialInput : BaseSkillState
    {
        public const float holdTime = 0.3f;

        public override void OnEnter ()
        {
            base.OnEnter();
            // Only the authority chooses the next state. Other instances stay in this state until
            // the authority's choice reaches them.
            if (!base.isAuthority) return;

            UninhibitedController controller = UninhibitedController.Get(base.characterBody);
            // The order of checks matters. An active uninhibited buff is checked first, so
            // pressing Special while transformed always exits, even if entering would also be
            // ready.
            if (base.characterBody.HasBuff(Buffs.uninhibitedBuff)) {
                // The held input is consumed when entering or exiting Uninhibited. The chaos mode
                // and fallback branches leave it alone.
                if (controller) controller.ConsumeHold();
                outer.SetNextState(new UninhibitedExit());
            }
            else if (ChaosModeController.UninhibitedReady(base.characterBody)) {
                if (controller) controller.ConsumeHold();
                outer.SetNextState(new UninhibitedEnter());
            }
            else if (!base.characterBody.HasBuff(Buffs.chaosModeBuff)) {
                outer.SetNextState(new ChaosModeActivate());
            }
            else {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
