/*
 * Runs the time-stop release of the super chaos special. On entry it stops time around the
 * character on the server and plays an effect, sound and animations on every instance. Each tick
 * it passes the entry velocity and the state's age to ShadowHover.Apply. After 0.4 seconds the
 * authority clears the override animation and returns to the main state.
 */
using EntityStates;
using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class SuperChaosControlTimeStop : BaseState
    {
        private Vector3 startVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            // Velocity is captured once here for the hover calls, or zero when there is no motor.
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
            // Only the server applies the time stop.
            if (UnityEngine.Networking.NetworkServer.active)
            {
                TimeStop.StopTimeAround(characterBody, characterBody.corePosition, StaticValues.superTimeStopRadius, StaticValues.superTimeStopDuration);
            }
            // The effect is skipped when its asset is not loaded; false keeps it local to each
            // instance.
            if (Assets.chaosControlEffect) EffectManager.SpawnEffect(Assets.chaosControlEffect, new EffectData { origin = characterBody.corePosition, rotation = Quaternion.identity }, false);
            Util.PlaySound("Play_shadow_chaossnap", gameObject);
            PlayAnimation("FullBody, Override", "ParryRelease");
            ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosModeActivate", false, true, false, 1f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ShadowHover.Apply(this, startVelocity, fixedAge, 0.15f, 0.15f);
            // Only the authority ends the state, and BufferEmpty stops the parry pose from
            // lingering.
            if (isAuthority && fixedAge >= 0.4f)
            {
                PlayAnimation("FullBody, Override", "BufferEmpty");
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
