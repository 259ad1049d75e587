using EntityStates;
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Body main state: the ball pose lasts from an air-capable jump to the next landing, and
    /// standing still long enough plays the extra idle.
    /// </summary>
    public class SonicEntityState : GenericCharacterMain
    {
        private const float idleExtraDelay = 10f;
        private float idleTimer;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.onHitGroundAuthority += OnHitGround;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!modelAnimator) return;

            bool grounded = characterMotor && characterMotor.isGrounded;
            // Covers landings this state did not see, e.g. a homing attack ending on the ground.
            if (grounded && modelAnimator.GetBool("isBall")) modelAnimator.SetBool("isBall", false);

            bool idle = grounded && inputBank && inputBank.moveVector.sqrMagnitude < 0.01f
                && !inputBank.skill1.down && !inputBank.skill2.down && !inputBank.skill3.down && !inputBank.skill4.down;
            if (!idle)
            {
                idleTimer = 0f;
                return;
            }
            idleTimer += Time.fixedDeltaTime;
            if (idleTimer >= idleExtraDelay)
            {
                // Replays every 10 s of standing still.
                idleTimer = 0f;
                PlayAnimation("Body", "IdleExtra");
            }
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.onHitGroundAuthority -= OnHitGround;
            base.OnExit();
        }

        public override void ProcessJump()
        {
            // Same rule as NewBoost: the ball pose only when a jump is left.
            if (isAuthority && hasCharacterMotor && jumpInputReceived && characterBody && characterMotor.jumpCount < characterBody.maxJumpCount && modelAnimator)
            {
                modelAnimator.SetBool("isBall", true);
            }
            base.ProcessJump();
        }

        private void OnHitGround(ref CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            if (modelAnimator && modelAnimator.GetBool("isBall")) modelAnimator.SetBool("isBall", false);
        }
    }
}
