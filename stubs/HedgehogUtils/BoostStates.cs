// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using EntityStates;
using HedgehogUtils.Boost.SkillDefs;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HedgehogUtils.Boost.EntityStates
{
    // Held utility: runs forward draining the meter; released -> brake (grounded) or main, dry -> boost idle.
    public class Boost : GenericCharacterMain
    {
        public bool airBoosting;
        public const float airBoostDuration = 0.5f;
        protected BoostLogic boostLogic;
        protected Vector3 boostDirection;
        GameObject aura;
        bool buffAdded;

        protected virtual BuffDef buff => null;
        protected virtual float boostStartMeterDrain => 10f;
        protected virtual float boostMeterDrain => boostLogic ? boostLogic.boostMeterDrain : 0f;

        public override void OnEnter()
        {
            base.OnEnter();
            boostLogic = GetComponent<BoostLogic>();
            if (characterMotor && !characterMotor.isGrounded && !Helpers.Flying(gameObject)) airBoosting = true;
            boostDirection = Direction();
            if (boostLogic)
            {
                boostLogic.boostDraining = true;
                if (boostStartMeterDrain > 0f) boostLogic.InstantChangeBoostMeter(-boostStartMeterDrain);
            }
            if (NetworkServer.active && buff) { characterBody.AddBuff(buff); buffAdded = true; }
            if (characterBody) characterBody.isSprinting = true;
            if (airBoosting && characterMotor)
            {
                characterMotor.disableAirControlUntilCollision = true;
                characterMotor.velocity = boostDirection * characterBody.moveSpeed;
            }
            CreateBoostVFX();
        }

        Vector3 Direction()
        {
            Vector3 d = inputBank ? inputBank.moveVector : Vector3.zero;
            d.y = 0f;
            if (d.sqrMagnitude < 0.01f) d = characterDirection ? characterDirection.forward : transform.forward;
            d.y = 0f;
            return d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && boostLogic && boostMeterDrain > 0f) boostLogic.RemoveBoost(boostMeterDrain * Time.fixedDeltaTime);
            if (characterBody) characterBody.isSprinting = true;
            bool moving = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f;
            if (moving) boostDirection = Direction();
            if (characterMotor)
            {
                characterMotor.moveDirection = boostDirection;
                if (airBoosting && fixedAge < airBoostDuration)
                    characterMotor.velocity = boostDirection * characterBody.moveSpeed;
            }
            if (!isAuthority || outer.nextState != null) return;
            bool grounded = characterMotor && characterMotor.isGrounded;
            bool held = inputBank && inputBank.skill3.down;
            bool dry = boostLogic && (!boostLogic.boostAvailable || boostLogic.predictedMeter <= 0f);
            if (!held)
            {
                if (grounded) SetBrakeState(boostDirection); else outer.SetNextStateToMain();
            }
            else if (dry || (grounded && !moving && fixedAge > 0.1f)) SetIdleState();
        }

        protected IBoostSkill BoostSkill => skillLocator && skillLocator.utility ? skillLocator.utility.skillDef as IBoostSkill : null;

        protected virtual void SetIdleState()
        {
            var skill = BoostSkill;
            var state = skill != null ? BoostSkillDef.InstantiateState(skillLocator.utility, skill.boostIdleState) : null;
            if (state != null) outer.SetNextState(state); else outer.SetNextStateToMain();
        }

        protected virtual void SetBrakeState(Vector3 endDirection)
        {
            var skill = BoostSkill;
            var state = skill != null ? BoostSkillDef.InstantiateState(skillLocator.utility, skill.brakeState) : null;
            if (state is Brake brake) brake.endDirection = endDirection;
            if (state != null) outer.SetNextState(state); else outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (boostLogic) boostLogic.boostDraining = false;
            if (buffAdded && characterBody) characterBody.RemoveBuff(buff);
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;
            RemoveBoostVFX();
            base.OnExit();
        }

        public Material overlayMaterial { get; private set; }

        protected virtual void CreateBoostVFX()
        {
            var auraPrefab = GetAuraPrefab();
            if (auraPrefab) aura = Object.Instantiate(auraPrefab, characterBody.coreTransform ? characterBody.coreTransform : transform);
            var flash = GetFlashPrefab();
            if (flash) EffectManager.SpawnEffect(flash, new EffectData { origin = characterBody.corePosition, rotation = Util.QuaternionSafeLookRotation(boostDirection) }, false);
            overlayMaterial = GetOverlayMaterial();
            Util.PlaySound(GetSoundString(), gameObject);
        }

        protected virtual void RemoveBoostVFX()
        {
            if (aura) Object.Destroy(aura);
            aura = null;
            overlayMaterial = null;
        }

        public virtual Material GetOverlayMaterial() => null;
        public virtual GameObject GetAuraPrefab() => null;
        public virtual GameObject GetFlashPrefab() => null;
        public virtual string GetSoundString() => "Play_hedgehogutils_boost";
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    // Utility held without moving (or with the meter dry): waits; moving with meter boosts again, release -> main.
    public class BoostIdle : GenericCharacterMain
    {
        protected BoostLogic boostLogic;

        public override void OnEnter()
        {
            base.OnEnter();
            boostLogic = GetComponent<BoostLogic>();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || outer.nextState != null) return;
            var slot = skillLocator ? skillLocator.utility : null;
            if (!inputBank || !inputBank.skill3.down || !slot) { outer.SetNextStateToMain(); return; }
            bool moving = inputBank.moveVector.sqrMagnitude > 0.01f;
            if (moving && BoostSkillDef.MeterReady(slot))
            {
                var state = BoostSkillDef.InstantiateState(slot, slot.skillDef.activationState);
                if (state != null) outer.SetNextState(state);
            }
        }
    }

    // Slides to a stop along the boost's last direction, then main.
    public class Brake : BaseState
    {
        public Vector3 endDirection;
        public float duration = 0.4f;
        float startSpeed;

        public override void OnEnter()
        {
            base.OnEnter();
            endDirection.y = 0f;
            endDirection = endDirection.sqrMagnitude > 0.0001f ? endDirection.normalized : transform.forward;
            if (characterMotor) { var v = characterMotor.velocity; v.y = 0f; startSpeed = Mathf.Max(v.magnitude, characterBody ? characterBody.moveSpeed : 0f); }
            Util.PlaySound("Play_hedgehogutils_brake", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                float speed = startSpeed * Mathf.Clamp01(1f - fixedAge / duration);
                characterMotor.velocity = new Vector3(endDirection.x * speed, characterMotor.velocity.y, endDirection.z * speed);
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}
