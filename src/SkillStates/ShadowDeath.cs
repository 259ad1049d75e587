/*
 * Death state that plays a voice line and, on the authority, drops the body straight down under
 * its own gravity, holding the base state's age while airborne for up to four seconds.
 */
using RoR2;

using ShadowTheHedgehog.Components;

using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class ShadowDeath : HedgehogUtils.Miscellaneous.Death
    {
        float fallSpeed;
        float airHold;

        public override void OnEnter()
        {
            base.OnEnter();
            
            Util.PlaySound("Play_shadow_vo_death", gameObject);

            if (characterMotor)
            {
                // Keeps only downward speed, so a body killed mid-jump starts falling from rest
                // instead of rising.
                fallSpeed = Mathf.Min(0f, characterMotor.velocity.y);
            }
        }

        public override void FixedUpdate()
        {
            if (airHold < 4f && !ShadowAnimator.IsGroundedForDeath(characterBody))
            {
                airHold += Time.fixedDeltaTime;
                // Subtracted before base.FixedUpdate to offset this tick's age, so base timing
                // stalls while airborne.
                fixedAge -= Time.fixedDeltaTime;
            }

            base.FixedUpdate();

            if (characterMotor && isAuthority)
            {
                if (characterMotor.isGrounded)
                {
                    fallSpeed = 0f;
                }
                else
                {
                    // Gravity is integrated per tick and clamped at -40; e.g. gravity -30 with a
                    // 0.02 s step adds -0.6 per tick.
                    fallSpeed = Mathf.Max(fallSpeed + Physics.gravity.y * Time.fixedDeltaTime, -40f);
                    characterMotor.velocity = new Vector3(0f, fallSpeed, 0f);
                }
            }
        }
    }
}
