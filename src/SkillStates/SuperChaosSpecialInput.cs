/*
 * Charge step of the super chaos special, which passes the entry velocity and the state's age to
 * ShadowHover.Apply each tick. On the authority, letting go of the special button leads to
 * SuperChaosControlTimeStop. Holding it for chaosBlastHoldTime leads to a super ChaosBlast
 * instead.
 */
using EntityStates;
using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class SuperChaosSpecialInput : BaseSkillState
    {
        private Vector3 startVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
            // Air control stays available during the charge instead of waiting for a collision.
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;
            PlayAnimation("FullBody, Override", "ParryEnter");
            ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosBlastCharge", false, false, true, 0f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ShadowHover.Apply(this, startVelocity, fixedAge, 0.35f, 0.15f);
            if (isAuthority)
            {
                // Release is checked first, so letting go on the tick the hold time is reached
                // still gives the time stop; return stops a second transition.
                if (!inputBank.skill4.down)
                {
                    outer.SetNextState(new SuperChaosControlTimeStop());
                    return;
                }
                // With a hold time of 0.5, a release at 0.3 seconds gives the time stop and
                // holding to 0.5 gives the blast.
                if (fixedAge >= StaticValues.chaosBlastHoldTime)
                {
                    outer.SetNextState(new ChaosBlast { isSuper = true });
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
