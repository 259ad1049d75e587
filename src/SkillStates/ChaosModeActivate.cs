/*
 * Chaos mode activation: on entry the server cleanses the body and grants the chaos mode buff, and
 * every copy plays the effect, sound and animation. Each tick applies ShadowHover using the
 * velocity captured on entry, until the authority returns to main after chaosModeActivateStopTime.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosModeActivate : BaseState
    {
        private Vector3 startVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;

            if (NetworkServer.active)
            {
                Util.CleanseBody(characterBody, true, false, false, true, true, false);

                // Checked so that activating again does not stack the buff.
                if (!characterBody.HasBuff(Buffs.chaosModeBuff))
                {
                    characterBody.AddBuff(Buffs.chaosModeBuff);
                }
            }

            if (Assets.chaosModeActivateEffect)
            {
                EffectManager.SimpleEffect(Assets.chaosModeActivateEffect, characterBody.corePosition, Quaternion.identity, false);
            }

            Util.PlaySound("Play_shadow_chaosmode_start", gameObject);
            PlayAnimation("FullBody, Override", "ParryRelease");
            ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosModeActivate", false, true, false, 1f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // startVelocity is captured once in OnEnter and passed here on every tick.
            ShadowHover.Apply(this, startVelocity, fixedAge, 0.15f, 0.15f);

            if (isAuthority && fixedAge >= StaticValues.chaosModeActivateStopTime)
            {
                // Clears the override layer before leaving, so the activation pose does not
                // linger.
                PlayAnimation("FullBody, Override", "BufferEmpty");
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Prioritized skills or higher can interrupt it.
            return InterruptPriority.PrioritySkill;
        }
    }
}
