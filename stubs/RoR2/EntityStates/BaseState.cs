// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EntityStates
{
    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;
        Animator _modelAnimator;
        protected Animator modelAnimator => _modelAnimator ? _modelAnimator : (_modelAnimator = GetModelAnimator());
        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (b) { attackSpeedStat = b.attackSpeed; damageStat = b.damage; critStat = b.crit; moveSpeedStat = b.moveSpeed; }
        }
        public bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        /// <summary>
        /// Empty here, so no recoil happens; the game kicks the camera through CameraTargetParams.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var t = GetModelTransform(); if (!t) return null;
            foreach (var g in t.GetComponentsInChildren<HitBoxGroup>()) if (g.groupName == groupName) return g;
            return null;
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", "Stun");
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
