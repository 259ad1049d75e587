/*
 * Charging state for the Chaos Spear. While the secondary is held, the authority raises a charge
 * level up to 2, each step costing one secondary stock. It moves to ChaosSpearFire on release or
 * after holding at full charge too long. Movement eases into a slow drift, and the charge sound
 * stops on exit.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosSpearCharge : BaseSkillState
    {
        /// <summary>
        /// Ranges 0–2; it starts at 1 for super or with the uninhibited buff, and is synced as a
        /// byte.
        /// </summary>
        protected int level;

        private float levelTimer;
        private float timeAtMaxLevel;
        private Vector3 startVelocity;
        private uint chargeSoundId;
        private bool uninhibited;

        protected virtual bool isSuper => false;

        public override void OnEnter()
        {
            base.OnEnter();
            // Uninhibited applies only outside super, and it also makes the fired spear home.
            uninhibited = !isSuper && characterBody.HasBuff(Buffs.uninhibitedBuff);
            level = isSuper || uninhibited ? 1 : 0;
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;

            if (characterMotor)
            {
                characterMotor.disableAirControlUntilCollision = false;
            }

            characterBody.SetAimTimer(2f);
            PlayAnimation("FullBody, Override", "ParryEnter");
            ShadowAnimator.SetMirror(GetModelTransform(), true);
            chargeSoundId = Util.PlaySound("Play_shadow_spear_chargeup", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(2f);

            if (characterMotor)
            {
                // Velocity blends from the entry velocity to a slow drift of 15% of move speed
                // with a small downward pull, over 0.35 s.
                Vector3 desired = inputBank.moveVector.normalized * characterBody.moveSpeed * 0.15f;
                desired.y = -0.5f;
                characterMotor.velocity = Vector3.Lerp(startVelocity, desired, Mathf.Clamp01(fixedAge / 0.35f));
            }

            // Leveling and the decision to fire run only on the authority.
            if (!isAuthority) return;

            // Hold back the secondary's recharge while charging
            GenericSkill secondary = skillLocator.secondary;

            if (secondary && secondary.stock < secondary.maxStock)
            {
                // Clamped at zero, and applied only while the secondary is below max stock.
                secondary.rechargeStopwatch = Mathf.Max(0f, secondary.rechargeStopwatch - Time.fixedDeltaTime);
            }

            // Higher attack speed shortens each level; a base of 0.5 s at attack speed 2 gives
            // 0.25 s.
            float timePerLevel = StaticValues.chaosSpearChargeTimePerLevelValue / attackSpeedStat;

            if (level < 2)
            {
                levelTimer += Time.fixedDeltaTime;

                // Without stock the timer keeps running, so a level is gained at once when a stock
                // comes back.
                if (levelTimer >= timePerLevel && skillLocator.secondary.stock > 0)
                {
                    levelTimer = 0f;
                    level++;
                    skillLocator.secondary.DeductStock(1);
                    OnLevelUp();
                }
            }
            else
            {
                timeAtMaxLevel += Time.fixedDeltaTime;
            }

            // timeAtMaxLevel only grows at level 2, so the hold limit counts from full charge.
            if (!inputBank.skill2.down || timeAtMaxLevel >= StaticValues.chaosSpearMaxHoldAfterFullCharge)
            {
                outer.SetNextState(new ChaosSpearFire { level = level, isSuper = isSuper, homing = uninhibited });
            }
        }

        public override void OnExit()
        {
            ShadowAnimator.SetMirror(GetModelTransform(), false);

            // Zero means no sound was started.
            if (chargeSoundId != 0)
            {
                AkSoundEngine.StopPlayingID(chargeSoundId);
            }

            base.OnExit();
        }

        protected virtual void OnLevelUp()
        {
            Util.PlaySound("Play_sonicthehedgehog_boost_change", gameObject);
            EffectManager.SimpleMuzzleFlash(Assets.sonicBoomKickEffect, gameObject, "SwingCenter", false);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write((byte)level);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            level = reader.ReadByte();
        }
    }
}
