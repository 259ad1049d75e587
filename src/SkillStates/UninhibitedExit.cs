/*
 * Turns Uninhibited off. On entry the server removes the uninhibited and chaos mode buffs and
 * refills the boost meter once. The left ring is restored at 0.81s and the right ring at 1.74s,
 * and the air or ground clip follows grounding. The authority ends the state at 2.54s, or earlier
 * once the player moves or jumps.
 */
using EntityStates;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class UninhibitedExit : BaseState
    {
        public const float duration = 2.54f;
        /// <summary>
        /// The order here is the reverse of UninhibitedEnter: the left ring comes back before the
        /// right one.
        /// </summary>
        public const float leftRingTime = 0.81f;
        public const float rightRingTime = 1.74f;

        private ShadowRings rings;
        private bool inAir;
        private bool leftDone;
        private bool rightDone;

        public override void OnEnter ()
        {
            base.OnEnter();
            rings = ShadowRings.Get(base.GetModelTransform());
            if (rings) rings.heldByStates++;
            if (NetworkServer.active) {
                if (base.characterBody.HasBuff(Buffs.uninhibitedBuff))
                    base.characterBody.RemoveBuff(Buffs.uninhibitedBuff);
                if (base.characterBody.HasBuff(Buffs.chaosModeBuff))
                    base.characterBody.RemoveBuff(Buffs.chaosModeBuff);
                HedgehogUtils.Boost.BoostLogic boost = base.characterBody
                    .GetComponent<HedgehogUtils.Boost.BoostLogic>();
                // Unlike UninhibitedEnter, the refill happens once and not every tick.
                if (boost) boost.AddBoost(boost.maxBoostMeter);
            }
            base.PlayAnimation("FullBody, Override", "BufferEmpty");
            inAir = base.characterMotor && !base.characterMotor.isGrounded;
            ShadowAnimator.Play(base.GetModelTransform(),
                inAir ? "Shadow_ReinhibitAir" : "Shadow_Reinhibit",
                false, true, false);
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            if (!leftDone && base.fixedAge >= leftRingTime) {
                leftDone = true;
                Restore(0);
            }
            if (!rightDone && base.fixedAge >= rightRingTime) {
                rightDone = true;
                Restore(1);
            }
            inAir = UninhibitedLegs.Follow(this, inAir,
                "Shadow_ReinhibitAir", "Shadow_Reinhibit");

            // Only the authority decides when to leave. Other instances just follow the rings and
            // clips.
            if (!base.isAuthority) return;
            // A squared magnitude above 0.01 means any stick input above 0.1 counts, as does
            // holding jump.
            bool playerAction = base.inputBank
                && (base.inputBank.moveVector.sqrMagnitude > 0.01f
                    || base.inputBank.jump.down);
            // The 0.15s grace period stops input that is already held from ending the state on its
            // first ticks. For example, holding forward ends it at about 0.15s, before either ring
            // time.
            if (base.fixedAge >= duration
                || (playerAction && base.fixedAge > 0.15f)) {
                outer.SetNextStateToMain();
            }
        }

        private void Restore (int side)
        {
            if (rings) rings.Restore(side, true);
        }

        public override void OnExit ()
        {
            // Both sides are restored here, so an early exit still puts back rings whose times
            // were never reached.
            Restore(0);
            Restore(1);
            if (rings) rings.heldByStates--;
            ShadowAnimator.Stop(base.GetModelTransform());
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Skill priority means other skills can interrupt this cooldown animation.
            return InterruptPriority.Skill;
        }
    }
}
