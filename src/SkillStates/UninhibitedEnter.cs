/*
 * Three-part flow for the Uninhibited special. UninhibitedSpecialInput picks a state: Enter runs
 * the transformation, Exit turns it off, and Knockdown strips it. This state hovers the character
 * for 3.67 seconds, releases the right ring and then the left ring, and keeps the boost meter
 * full. At the end, Begin plays the transformation effects and, on the server, adds the chaos mode
 * and uninhibited buffs. The authority then returns to the main state. If the state is interrupted
 * after the second ring is released, OnExit still runs Begin. The ShadowRings hold taken in
 * OnEnter is always released in OnExit.
 */
using EntityStates;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class UninhibitedEnter : BaseState
    {
        /// <summary>
        /// All three times are in seconds and are compared against fixedAge. The right ring goes
        /// first, then the left, then the transformation finishes.
        /// </summary>
        public const float duration = 3.67f;
        public const float rightRingTime = 1.157f;
        public const float leftRingTime = 2.5f;

        /// <summary>
        /// Captured once so ShadowHover can work from the velocity the character had on entry for
        /// the whole state.
        /// </summary>
        private Vector3 startVelocity;
        private bool inAir;
        /// <summary>
        /// heldByStates is a counter. This state adds one in OnEnter and removes one in OnExit, and
        /// the two must stay paired.
        /// </summary>
        private ShadowRings rings;
        private bool rightDone;
        private bool leftDone;
        /// <summary>
        /// Set by whichever of FixedUpdate or OnExit gets there first, so Begin runs at most once
        /// per state.
        /// </summary>
        private bool finished;

        public override void OnEnter ()
        {
            base.OnEnter();
            startVelocity = base.characterMotor
                ? base.characterMotor.velocity : Vector3.zero;
            rings = ShadowRings.Get(base.GetModelTransform());
            if (rings) rings.heldByStates++;
            // Buffs only change on the server. The cleanse runs there too, right before the state
            // starts.
            if (NetworkServer.active) {
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                Util.CleanseBody(base.characterBody, true, false, false, true, true, false);
            }
            base.PlayAnimation("FullBody, Override", "ParryRelease");
            // Only picks the starting clip. After this, UninhibitedLegs swaps between the air and
            // ground clips as grounding changes.
            inAir = base.characterMotor && !base.characterMotor.isGrounded;
            ShadowAnimator.Play(base.GetModelTransform(),
                inAir ? "Shadow_UninhibitAir" : "Shadow_Uninhibit",
                false, false, true);

            Util.PlaySound("Play_shadow_chaosmode_start", base.gameObject);
        }

        public override void FixedUpdate ()
        {
            base.FixedUpdate();
            ShadowHover.Apply(this, startVelocity, base.fixedAge);
            inAir = UninhibitedLegs.Follow(this, inAir,
                "Shadow_UninhibitAir", "Shadow_Uninhibit");

            // fixedAge stays above the threshold on every later tick, so the flags keep each ring
            // from being released more than once.
            if (!rightDone && base.fixedAge >= rightRingTime) {
                rightDone = true;
                ReleaseRing(1);
            }
            if (!leftDone && base.fixedAge >= leftRingTime) {
                leftDone = true;
                ReleaseRing(0);
            }
            // Refilled every tick rather than once, so the meter stays at its maximum for the
            // whole transformation.
            if (NetworkServer.active
                && base.characterBody.GetComponent<HedgehogUtils.Boost.BoostLogic>()) {
                HedgehogUtils.Boost.BoostLogic boost = base.characterBody
                    .GetComponent<HedgehogUtils.Boost.BoostLogic>();
                boost.AddBoost(boost.maxBoostMeter);
            }

            // Begin runs on every instance, so each one shows the effects. Only the authority
            // moves the state machine on.
            if (base.fixedAge >= duration && !finished) {
                finished = true;
                Begin();
                if (base.isAuthority) {
                    base.PlayAnimation("FullBody, Override", "BufferEmpty");
                    outer.SetNextStateToMain();
                }
            }
        }

        private void ReleaseRing (int side)
        {
            if (rings) rings.Release(side);
        }

        private void Begin ()
        {
            if (Assets.uninhibitedTransformEffect) {
                EffectManager.SpawnEffect(Assets.uninhibitedTransformEffect,
                    new EffectData {
                        origin = base.characterBody.corePosition,
                        scale = 12f
                    }, false);
            }
            if (Guns.superDissolveFlash) {
                EffectManager.SpawnEffect(Guns.superDissolveFlash,
                    new EffectData {
                        origin = base.characterBody.corePosition
                    }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(base.characterBody.corePosition,
                new Wave { amplitude = 1.5f, frequency = 30f, cycleOffset = 0f },
                0.5f, 30f, true);

            if (NetworkServer.active) {
                // HasBuff checks make sure a buff that is already present gets no second stack.
                if (!base.characterBody.HasBuff(Buffs.chaosModeBuff))
                    base.characterBody.AddBuff(Buffs.chaosModeBuff);
                if (!base.characterBody.HasBuff(Buffs.uninhibitedBuff))
                    base.characterBody.AddBuff(Buffs.uninhibitedBuff);
            }
        }

        public override void OnExit ()
        {
            if (!finished) {
                finished = true;
                // When the state is cut short, the buffs are only granted once both rings are off.
                // For example, an exit at 3.0s runs Begin, but an exit at 2.0s does not.
                if (base.fixedAge >= leftRingTime) Begin();
            }
            if (NetworkServer.active
                && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            if (rings) {
                rings.heldByStates--;
                // Stamped on exit, so it counts from the moment the state actually ends, including
                // early exits.
                rings.keepOffUntil = Time.time + 1.5f;
            }
            ShadowAnimator.Stop(base.GetModelTransform());
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority lets only death-level interrupts end the transformation early.
            return InterruptPriority.Death;
        }
    }
}
