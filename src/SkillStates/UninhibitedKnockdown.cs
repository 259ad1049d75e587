/*
 * Forced exit from Uninhibited. On the server it removes the uninhibited and chaos mode buffs,
 * adds the exhausted buff and empties the boost meter. While active, the character is pinned in
 * place horizontally. If airborne, it falls, lands and waits before playing a get-up clip. If
 * grounded, it loops an injury clip instead. The authority returns to main only after the minimum
 * duration has passed, the character is on the ground and the get-up clip has finished. OnExit
 * removes the exhausted buff and restores every ring.
 */
using EntityStates;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class UninhibitedKnockdown : BaseState
    {
        /// <summary>
        /// -1 means the character has not landed yet. When it lands, this is set to the fixedAge at
        /// landing.
        /// </summary>
        private float landedAt = -1f;
        private ShadowRings rings;
        private bool falling;
        private bool gotUp;
        /// <summary>
        /// -1 means no get-up clip has started, and getUpDone then treats the get-up as finished.
        /// </summary>
        private float getUpStart = -1f;

        public const float getUpDuration = 2.45f;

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
                if (!base.characterBody.HasBuff(Buffs.uninhibitedExhaustedBuff))
                    base.characterBody.AddBuff(Buffs.uninhibitedExhaustedBuff);
                HedgehogUtils.Boost.BoostLogic boost = base.characterBody
                    .GetComponent<HedgehogUtils.Boost.BoostLogic>();
                if (boost) boost.RemoveBoost(boost.maxBoostMeter);
            }
            if (base.characterMotor) {
                // Horizontal motion is cleared, and vertical motion is kept only if it is
                // downward. For example, (5, 8, 3) becomes (0, 0, 0), while (5, -4, 3) becomes (0,
                // -4, 0).
                base.characterMotor.velocity = new Vector3(0f,
                    Mathf.Min(0f, base.characterMotor.velocity.y), 0f);
            }

            base.PlayAnimation("FullBody, Override", "BufferEmpty");
            falling = base.characterMotor && !base.characterMotor.isGrounded;
            if (falling) {
                ShadowAnimator.Play(base.GetModelTransform(), "Shadow_DeathFall",
                    true, false, false);
            }
            else {
                // A grounded start skips the fall, landing and get-up steps. getUpStart stays at
                // -1, so only the minimum duration holds the state.
                gotUp = true;
                ShadowAnimator.Play(base.GetModelTransform(), "Shadow_InjuryLoop",
                    true, false, false);
            }

            Util.PlaySound("Play_shadow_chaosmode_start", base.gameObject);
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            if (base.characterMotor) {
                // Repeated every tick so that input and existing speed cannot move the character
                // sideways. Vertical speed is left alone, so falling still works.
                base.characterMotor.moveDirection = Vector3.zero;
                Vector3 v = base.characterMotor.velocity;
                base.characterMotor.velocity = new Vector3(0f, v.y, 0f);
            }
            if (base.characterBody) base.characterBody.isSprinting = false;
            if (NetworkServer.active) {
                HedgehogUtils.Boost.BoostLogic boost = base.characterBody
                    .GetComponent<HedgehogUtils.Boost.BoostLogic>();
                // The meter is emptied again whenever something refills it, so boost stays
                // unavailable for the whole knockdown.
                if (boost && boost.boostMeter > 0f)
                    boost.RemoveBoost(boost.maxBoostMeter);
            }

            if (falling && base.characterMotor && base.characterMotor.isGrounded) {
                falling = false;
                landedAt = base.fixedAge;
                ShadowAnimator.Play(base.GetModelTransform(), "Shadow_DeathLand",
                    false, false, true);
            }

            // The get-up starts at the later of two times: landing plus the ground time, or 2.55s
            // after entry. A quick landing still waits for 2.55s, while a late landing waits out
            // the full ground time.
            if (!gotUp && landedAt >= 0f && base.fixedAge >= Mathf.Max(landedAt + StaticValues.uninhibitedKnockdownGroundTime, 2.55f)) {
                gotUp = true;
                getUpStart = base.fixedAge;
                ShadowAnimator.Play(base.GetModelTransform(), "Shadow_GetUp",
                    false, false, true);
            }

            bool getUpDone = getUpStart < 0f || base.fixedAge >= getUpStart + getUpDuration;
            // Every condition must hold on the same tick: authority, minimum duration passed, not
            // falling, gotUp set, and the get-up clip finished if one was started.
            bool finished = base.isAuthority && base.fixedAge >= StaticValues.uninhibitedKnockdownDuration
                && !falling && gotUp
                && getUpDone;
            if (finished) outer.SetNextStateToMain();
        }

        public override void OnExit ()
        {
            if (NetworkServer.active
                && base.characterBody.HasBuff(Buffs.uninhibitedExhaustedBuff)) {
                base.characterBody.RemoveBuff(Buffs.uninhibitedExhaustedBuff);
            }
            if (rings) {
                // The rings are restored before the hold is released, so no side is left removed
                // once this state ends.
                rings.RestoreAll(true);
                rings.heldByStates--;
            }
            ShadowAnimator.Stop(base.GetModelTransform());
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority keeps ordinary skills from cutting the knockdown short.
            return InterruptPriority.Death;
        }
    }
}
