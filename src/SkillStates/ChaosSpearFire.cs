/*
 * Fires a burst of projectiles in a random cone around the aim direction, with prefab, count,
 * spread and damage taken from per-level tables. Throw animations, sound and muzzle flash play on
 * every client, but only the authority spawns projectiles. While the state runs, the character
 * drifts slowly downward. The state returns to the main state once an attack-speed-scaled duration
 * has passed. Level and isSuper are synced over the network.
 */
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosSpearFire : EntityStates.BaseSkillState
    {
        public int level;
        public bool isSuper = false;
        public bool homing = false;

        private const float baseDuration = 0.35f;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // Higher attack speed shortens the state; for example, 0.35 / 2 gives 0.175 s.
            duration = baseDuration / attackSpeedStat;

            PlayAnimation("FullBody, Override", "BufferEmpty");
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0.0f);

            Components.ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosSpearAir", false, false, false, 1f, false);

            Util.PlaySound("Play_shadow_spear_shoot", gameObject);

            EffectManager.SimpleMuzzleFlash(Modules.Assets.sonicBoomKickEffect, gameObject, "SwingCenter", false);

            if (isAuthority)
            {
                Fire();
            }
        }

        private void Fire()
        {
            var shootRay = GetAimRay();

            // Either flag selects the super prefab array. The level value indexes every table
            // below, so it must be a valid index in each of them.
            var prefab = isSuper || homing ? Modules.Projectiles.superChaosSpearPrefabs[level] : Modules.Projectiles.chaosSpearPrefabs[level];

            int count = Modules.StaticValues.chaosSpearCount[level];
            // For example, a count of 4 and a multiplier of 1.5 round to 6 spears.
            if (isSuper) count = Mathf.RoundToInt(count * Modules.StaticValues.superChaosSpearCountMultiplier);
            float spreadDegrees = Modules.StaticValues.chaosSpearSpreadDegrees[level];
            // This keeps a super burst spread out when this level's spread is zero or negative.
            if (isSuper && spreadDegrees <= 0f) spreadDegrees = Modules.StaticValues.chaosSpearSpreadDegrees[1];
            float damageMult = Modules.StaticValues.chaosSpearDamagePerLevel[level];

            // One crit roll is made for the whole burst, so every spear shares it.
            bool isCrit = Util.CheckRoll(critStat, characterBody.master);

            Quaternion baseRotation = Util.QuaternionSafeLookRotation(shootRay.direction);

            for (int i = 0; i < count; i++)
            {
                // This picks a random point in a disk whose radius is spreadDegrees. Y becomes
                // pitch and X becomes yaw.
                Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * spreadDegrees;

                // Because the offset multiplies after the base rotation, it applies relative to
                // the aim direction.
                Quaternion spreadRotation = baseRotation * Quaternion.Euler(randomOffset.y, randomOffset.x, 0f);

                ProjectileManager.instance.FireProjectile(
                    prefab,
                    shootRay.origin,
                    spreadRotation,
                    gameObject,
                    damageMult * damageStat,
                    200f,
                    isCrit,
                    DamageColorIndex.Default,
                    null,
                    Modules.StaticValues.chaosSpearSpeed);
            }

            characterBody.AddSpreadBloom(1.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterMotor)
            {
                // Velocity is overwritten every tick: 30% of move speed horizontally and a fixed
                // -0.5 vertically, so gravity and existing momentum are discarded.
                Vector3 drift = inputBank.moveVector.normalized * characterBody.moveSpeed * 0.3f;
                drift.y = -0.5f;
                characterMotor.velocity = drift;
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            // Level is sent as a byte, so it must stay within 0–255.
            base.OnSerialize(writer);
            writer.Write((byte)level);
            writer.Write(isSuper);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            level = reader.ReadByte();
            isSuper = reader.ReadBoolean();
        }
    }
}
