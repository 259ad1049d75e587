// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class BaseCharacterMain : BaseState
    {
        protected bool hasCharacterMotor, hasCharacterDirection, hasCharacterBody, hasInputBank, hasSkillLocator, hasModelAnimator;
        public override void OnEnter()
        {
            base.OnEnter();
            hasCharacterMotor = characterMotor; hasCharacterDirection = characterDirection; hasCharacterBody = characterBody;
            hasInputBank = inputBank; hasSkillLocator = skillLocator; hasModelAnimator = modelAnimator;
        }
        protected virtual void UpdateAnimationParameters()
        {
            if (!hasModelAnimator || !hasCharacterMotor) return;
            modelAnimator.SetBool("isGrounded", characterMotor.isGrounded);
            modelAnimator.SetBool("isMoving", characterMotor.moveDirection.sqrMagnitude > 0.01f);
            if (hasCharacterBody) modelAnimator.SetBool("isSprinting", characterBody.isSprinting);
        }
        public override void Update() { base.Update(); UpdateAnimationParameters(); }
    }

    public class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector, aimDirection;
        public bool jumpInputReceived, sprintInputReceived;
        public override void OnEnter()
        {
            base.OnEnter();
            if (hasCharacterMotor) characterMotor.onHitGroundAuthority += OnHitGround;
        }
        public override void OnExit()
        {
            if (hasCharacterMotor && characterMotor) characterMotor.onHitGroundAuthority -= OnHitGround;
            base.OnExit();
        }
        void OnHitGround(ref CharacterMotor.HitGroundInfo info) { if (hasModelAnimator && modelAnimator) modelAnimator.SetBool("isGrounded", true); }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }
        protected virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived |= inputBank.sprint.down;
        }
        public virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection)
            {
                Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
                if (characterBody && characterBody.shouldAim) flat = new Vector3(aimDirection.x, 0f, aimDirection.z);
                if (flat.sqrMagnitude > 0.0001f) characterDirection.moveVector = flat;
            }
            if (hasCharacterBody && isAuthority)
            {
                bool sprint = characterBody.isSprinting || sprintInputReceived;
                sprintInputReceived = false;
                // Only near-zero movement ends a sprint here; the game also ends it when movement
                // turns too far from the aim, unless the body may sprint in any direction.
                if (moveVector.sqrMagnitude < 0.01f) sprint = false;
                characterBody.isSprinting = sprint;
            }
            ProcessJump();
        }
        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !hasCharacterBody || !jumpInputReceived) return;
            jumpInputReceived = false;
            if (characterMotor.jumpCount >= characterBody.maxJumpCount) return;
            ApplyJumpVelocity(characterMotor, characterBody, 1f, 1f);
            if (hasModelAnimator) modelAnimator.SetBool("isGrounded", false);
            Util.PlaySound(characterMotor.jumpCount == 0 ? (sfxLocator ? sfxLocator.jumpSound : "") : "Play_char_jump", gameObject);
            characterMotor.jumpCount++;
            characterBody.OnJump();
        }
        public static void ApplyJumpVelocity(CharacterMotor motor, CharacterBody body, float horizontalBonus, float verticalBonus, bool vault = false)
        {
            // Scales the raw move direction, length and height included; the game flattens and
            // normalizes it first, so a half-tilted stick still jumps at full move speed.
            Vector3 v = motor.moveDirection * body.moveSpeed * horizontalBonus;
            v.y = body.jumpPower * verticalBonus;
            motor.Motor.ForceUnground();
            motor.velocity = v;
        }
        protected virtual bool CanExecuteSkill(GenericSkill skillSlot) => true;
        protected virtual void PerformInputs()
        {
            if (!isAuthority || !hasInputBank || !hasSkillLocator) return;
            HandleSkill(skillLocator.primary, ref inputBank.skill1);
            HandleSkill(skillLocator.secondary, ref inputBank.skill2);
            HandleSkill(skillLocator.utility, ref inputBank.skill3);
            HandleSkill(skillLocator.special, ref inputBank.skill4);
        }
        void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || !CanExecuteSkill(skill)) return;
            if (skill.mustKeyPress && button.hasPressBeenClaimed) return;
            if (skill.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }
    }
}
