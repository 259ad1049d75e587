/*
 * Fires a fixed number of projectiles on a timer. Each step it passes the entry velocity and the
 * state age to ShadowHover. Subclasses swap the projectile and damage coefficient through the
 * virtual properties.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Kicks out Shadow Boom waves: sonicBoomCount shots, sonicBoomFireTime apart (shortened by
    /// attack speed), hovering meanwhile.
    /// </summary>
    public class SonicBoom : BaseSkillState
    {
        protected virtual GameObject projectilePrefab => Projectiles.sonicBoomPrefab;
        protected virtual float damageCoefficient => StaticValues.sonicBoomDamageCoefficient;

        private float fireInterval;
        private float duration;
        private int fired;
        private Vector3 startVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            // With attack speed 2 the interval halves, and the duration shrinks with it.
            fireInterval = StaticValues.sonicBoomFireTime / attackSpeedStat;
            // One more interval after the last shot to recover.
            duration = fireInterval * (StaticValues.sonicBoomCount + 1f);
            // Captured once on entry and handed to the hover every step.
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
            // One second longer than the state, so the body keeps facing the aim a little after it
            // ends.
            characterBody.SetAimTimer(duration + 1f);
            PlayAnimation("FullBody, Override", "SonicBoom", "Slash.playbackRate", duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(2f);
            ShadowHover.Apply(this, startVelocity, fixedAge);

            // The first wave leaves after one interval, the next one interval later.
            if (fired < StaticValues.sonicBoomCount && fixedAge >= fireInterval * (fired + 1))
            {
                // At most one wave per step.
                Fire();
                fired++;
            }

            // The duration is one interval past the last shot, so every wave has fired before the
            // state ends.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            Util.PlaySound("Play_sonicthehedgehog_sonic_boom", gameObject);
            EffectManager.SimpleMuzzleFlash(Assets.sonicBoomKickEffect, gameObject, "SwingCenter", false);
            // Sound and flash play on every client; only the authority spawns the projectile, and
            // a missing prefab skips it.
            if (!isAuthority || !projectilePrefab) return;

            Ray aimRay = GetAimRay();
            // Zero force.
            ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject,
                damageCoefficient * damageStat, 0f, RollCrit());
        }

        public override void OnExit()
        {
            // Clears the override layer so the kick animation does not linger after an interrupt.
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
