/*
 * Decides the special skill from how it is held, hovering from the velocity the character had on
 * entry. On the authority, releasing the button leaves the state if the chaos mode buff is
 * present, or enters ChaosModeActivate if not. Holding past chaosBlastHoldTime spends one special
 * stock and enters ChaosBlast.
 */
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    // Release the button to activate Chaos Mode (or leave it when already active);
    // hold it long enough to charge a Chaos Blast.
    public class ChaosSpecialInput : EntityStates.BaseSkillState
    {
        private Vector3 startVelocity;

        public override void OnEnter()
        {
            base.OnEnter();

            // Captured once on entry and then passed to ShadowHover every tick.
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
            if (characterMotor)
            {
                characterMotor.disableAirControlUntilCollision = false;
            }

            PlayAnimation("FullBody, Override", "ParryEnter");
            Components.ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosBlastCharge", false, false, true, 0f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // This runs before the authority check, so the hover motion runs on every client.
            ShadowHover.Apply(this, startVelocity, fixedAge, 0.35f, 0.15f);

            if (!isAuthority)
            {
                return;
            }

            bool inChaosMode = characterBody.HasBuff(Modules.Buffs.chaosModeBuff);

            // Release is checked first, so a release on the same tick the hold time is reached
            // takes the release path.
            if (!inputBank.skill4.down)
            {
                if (inChaosMode)
                {
                    PlayAnimation("FullBody, Override", "BufferEmpty");
                    Components.ShadowAnimator.Stop(GetModelTransform());
                    outer.SetNextStateToMain();
                }
                else
                {
                    outer.SetNextState(new ChaosModeActivate());
                }
            }
            else if (fixedAge >= Modules.StaticValues.chaosBlastHoldTime)
            {
                // Stock is spent only on the blast path.
                skillLocator.special.DeductStock(1);
                outer.SetNextState(new ChaosBlast());
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
