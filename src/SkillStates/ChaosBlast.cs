/*
 * Shadow's special: a charge-then-explode area attack that holds the character in place and whose
 * reach depends on the boost meter spent, or on super form. OnEnter turns the meter into a 0–1
 * power value, stops the character, and adds the blast buff and a camera override. FixedUpdate
 * then runs a Charging phase that grows an indicator to the start radius, followed by an Exploding
 * phase that fires repeated server-side blast ticks out to a power-scaled radius. Power, origin
 * and isSuper are serialized so every copy computes the same radii. OnExit undoes the buff,
 * resistance, camera, fall-damage flag and indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HedgehogUtils.Boost;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosBlast : BaseState
    {
        /// <summary>
        /// Raised on the server from FireTick whenever a tick adds at least one new
        /// HealthComponent, passing the body and the running count of distinct ones hit during this
        /// blast.
        /// </summary>
        public static event Action<CharacterBody, int> onServerEnemiesHit;

        /// <summary>
        /// Set by whoever creates the state, before entry; super blasts use full power, a larger
        /// size and more damage, and the flag is serialized to other copies.
        /// </summary>
        public bool isSuper;

        private Phase phase;
        /// <summary>
        /// 0–1 fraction of the boost meter held on entry, or 1 for super; it drives both the max
        /// radius and the tick damage.
        /// </summary>
        private float power;
        /// <summary>
        /// Fixed at the core position on entry; every effect, indicator and blast is centred here.
        /// </summary>
        private Vector3 origin;
        /// <summary>
        /// Time within the current phase; reset to zero when Charging switches to Exploding.
        /// </summary>
        private float phaseTimer;
        private float tickTimer;
        /// <summary>
        /// Distinct HealthComponents hit across all ticks, so hitting the same target again does
        /// not raise the count sent to onServerEnemiesHit.
        /// </summary>
        private readonly HashSet<HealthComponent> enemiesHit = new HashSet<HealthComponent>();
        private float chargeEffectTimer;
        private float cleanseTimer;

        private ChaosModeController controller;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;
        private GameObject areaIndicator;
        private float indicatorSpin;

        private const float indicatorSpinSpeed = 25f;
        private static readonly Vector3 indicatorSpinAxis = new Vector3(0.25f, 1f, 0.15f).normalized;

        private enum Phase { Charging, Exploding }

        public override void OnEnter()
        {
            base.OnEnter();

            controller = GetComponent<ChaosModeController>();

            if (cameraTargetParams)
            {
                // Pulls the camera out, farther for super, with priority 2 and a 0.6 s blend; the
                // handle is kept so OnExit can remove it.
                cameraHandle = cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = new CharacterCameraParamsData
                    {
                        maxPitch = 70f,
                        minPitch = -70f,
                        pivotVerticalOffset = 1.1f,
                        idealLocalCameraPos = new Vector3(0f, 2f, isSuper ? StaticValues.superChaosBlastCameraDistance : StaticValues.chaosBlastCameraDistance),
                        wallCushion = 0.1f
                    },
                    priority = 2
                }, 0.6f);
            }

            if (isSuper)
            {
                power = 1f;
            }
            else
            {
                // The meter is read before it is drained, so the whole meter on entry becomes
                // power, e.g. 60 of a 100 max gives 0.6; without a BoostLogic, power stays 0.
                BoostLogic boostLogic = GetComponent<BoostLogic>();
                float meter = 0f;
                float max = 100f;

                if (boostLogic)
                {
                    // The server reads the authoritative meter, other peers the predicted one.
                    meter = NetworkServer.active ? boostLogic.boostMeter : boostLogic.predictedMeter;
                    // Clamped to at least 1 so the division below never divides by zero.
                    max = Mathf.Max(1f, boostLogic.maxBoostMeter);
                    // Subtracts the full maximum, emptying the meter whatever its level.
                    boostLogic.InstantChangeBoostMeter(-max);
                }

                power = Mathf.Clamp01(meter / max);
            }

            if (controller)
            {
                // Reset to false in OnExit.
                controller.superBlast = isSuper;
            }

            origin = characterBody.corePosition;

            if (characterMotor)
            {
                // Stopped on entry and again every tick, so the character stays put for the whole
                // state.
                characterMotor.velocity = Vector3.zero;
            }

            if (NetworkServer.active)
            {
                characterBody.AddBuff(Buffs.chaosBlastBuff);
                // Buffs and cleansing are done on the server only; the cleanse is repeated every
                // 0.1 s in FixedUpdate.
                Util.CleanseBody(characterBody, true, false, false, true, true, false);
            }

            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // Full charge resistance holds through charging, then fades during the Exploding
            // phase.
            SetResistance(StaticValues.chaosBlastChargeResistance);

            PlayAnimation("FullBody, Override", "ParryEnter");
            ShadowAnimator.Play(GetModelTransform(), "Shadow_ChaosBlastCharge", false, false, true, 1f, true);
            Util.PlaySound("Play_shadow_chaosblast_chargeup", gameObject);
            SpawnChargeEffect();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }

            if (NetworkServer.active)
            {
                // Counts down to repeat the cleanse every 0.1 s; it starts at 0, so the first tick
                // cleanses too.
                cleanseTimer -= Time.fixedDeltaTime;

                if (cleanseTimer <= 0f)
                {
                    cleanseTimer = 0.1f;
                    Util.CleanseBody(characterBody, true, false, false, true, true, false);
                }
            }

            // Runs every tick in both phases, so the special cannot recharge at any point during
            // the blast.
            PauseSpecialCooldown();
            phaseTimer += Time.fixedDeltaTime;

            if (phase == Phase.Charging)
            {
                // The indicator grows linearly from 0.5 to the start radius over the charge time;
                // halfway through charging it sits midway between them.
                UpdateAreaIndicator(Mathf.Lerp(0.5f, StartRadius(), Mathf.Clamp01(phaseTimer / StaticValues.chaosBlastChargeTime)));

                chargeEffectTimer += Time.fixedDeltaTime;
                // Repeats the charge effect every 0.5 s, on top of the one spawned in OnEnter.
                if (chargeEffectTimer >= 0.5f)
                {
                    chargeEffectTimer = 0f;
                    SpawnChargeEffect();
                }

                if (phaseTimer >= StaticValues.chaosBlastChargeTime)
                {
                    phase = Phase.Exploding;
                    phaseTimer = 0f;
                    // Starting the tick timer full makes the first blast fire on the next
                    // FixedUpdate instead of one interval later.
                    tickTimer = StaticValues.chaosBlastTickInterval;
                    Util.PlaySound("Play_shadow_chaosblast_explosion", gameObject);
                }

                // The Charging branch always returns here, so the blast logic below never runs in
                // it, not even on the frame the phase switches.
                return;
            }

            // 0–1 progress through the Exploding phase; it sets the radius, and the state ends
            // once phaseTimer passes the duration.
            float expansion = Mathf.Clamp01(phaseTimer / StaticValues.chaosBlastDuration);
            // Resistance falls linearly from the charge value to zero over the fade time, then
            // stays at zero.
            SetResistance(StaticValues.chaosBlastChargeResistance * (1f - Mathf.Clamp01(phaseTimer / StaticValues.chaosBlastResistanceFadeTime)));
            UpdateAreaIndicator(CurrentRadius(expansion));

            tickTimer += Time.fixedDeltaTime;
            if (tickTimer >= StaticValues.chaosBlastTickInterval)
            {
                // Subtracts rather than resets, so leftover time carries into the next interval
                // and the tick rate does not drift with frame timing.
                tickTimer -= StaticValues.chaosBlastTickInterval;
                float radius = CurrentRadius(expansion);
                // Effects play on every peer; only the server applies damage.
                SpawnExplosionEffect(radius);

                if (NetworkServer.active)
                {
                    FireTick(radius);
                }
            }

            // Only the authority ends the state; other copies wait for the state change to arrive.
            if (isAuthority && phaseTimer >= StaticValues.chaosBlastDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        private float SizeMultiplier()
        {
            return isSuper ? StaticValues.superChaosBlastSizeMultiplier : 1f;
        }

        private float StartRadius()
        {
            return StaticValues.chaosBlastStartRadius * SizeMultiplier();
        }

        private float MaxRadius()
        {
            // Below half power the radius is 25 × lerp(0.3, 1, power), 7.5 at zero power and 25 ×
            // 0.44 = 11 at 0.2; from half power up it goes from 22 to chaosBlastMaxRadius. Both
            // branches are scaled by the super size multiplier.
            return (power < 0.5f
                ? 25f * Mathf.Lerp(0.3f, 1f, power)
                : Mathf.Lerp(22f, StaticValues.chaosBlastMaxRadius, (power - 0.5f) / 0.5f)) * SizeMultiplier();
        }

        private float CurrentRadius(float t)
        {
            // The radius reaches its max once t hits chaosBlastGrowFraction and holds there; with
            // a fraction of 0.5, for example, t = 0.25 lands halfway from the start radius to the
            // max.
            float growth = Mathf.Clamp01(t / StaticValues.chaosBlastGrowFraction);
            return Mathf.Lerp(StartRadius(), MaxRadius(), growth);
        }

        private void FireTick(float radius)
        {
            // Damage scales from chaosBlastMinPowerScale at zero power to full at power 1, then is
            // multiplied again for super.
            float powerScale = Mathf.Lerp(StaticValues.chaosBlastMinPowerScale, 1f, power) * (isSuper ? StaticValues.superChaosBlastDamageMultiplier : 1f);

            // No falloff and no force, so every target inside the radius takes the same damage
            // each tick, and the caster is never hit.
            BlastAttack attack = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = origin,
                radius = radius,
                baseDamage = StaticValues.chaosBlastTickDamageCoefficient * powerScale * damageStat,
                baseForce = 0f,
                bonusForce = Vector3.zero,
                crit = RollCrit(),
                procCoefficient = StaticValues.chaosBlastProcCoefficient,
                falloffModel = BlastAttack.FalloffModel.None,
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = DamageType.Generic
            };
            attack.damageType.damageSource = DamageSource.Special;

            BlastAttack.Result result = attack.Fire();
            int previous = enemiesHit.Count;

            if (result.hitPoints != null)
            {
                // Bounded by both hitCount and the array length; hurtboxes without a
                // HealthComponent are skipped, and the set drops duplicates.
                for (int i = 0; i < result.hitCount && i < result.hitPoints.Length; i++)
                {
                    HurtBox hurtbox = result.hitPoints[i].hurtBox;

                    if (hurtbox && hurtbox.healthComponent)
                    {
                        enemiesHit.Add(hurtbox.healthComponent);
                    }
                }
            }

            // The event fires only when this tick added a new target, and it passes the cumulative
            // distinct count, not this tick's hits.
            if (enemiesHit.Count != previous && onServerEnemiesHit != null)
            {
                onServerEnemiesHit(characterBody, enemiesHit.Count);
            }
        }

        private void SpawnChargeEffect()
        {
            if (Assets.chaosBlastChargeEffect)
            {
                // Not transmitted; each peer runs this state and spawns its own copy at the fixed
                // origin.
                EffectManager.SimpleEffect(Assets.chaosBlastChargeEffect, origin, Quaternion.identity, false);
            }
        }

        private void SpawnExplosionEffect(float radius)
        {
            if (!Assets.chaosBlastExplosionEffect)
            {
                return;
            }

            // Super always plays 6 effects per tick; otherwise the count comes from StaticValues.
            int count = isSuper ? 6 : StaticValues.chaosBlastExplosionsPerTick;

            for (int i = 0; i < count; i++)
            {
                // Random points within 85% of the radius horizontally, with a vertical offset
                // between -0.125 and 0.2 of the radius.
                Vector2 ring = UnityEngine.Random.insideUnitCircle * radius * 0.85f;
                Vector3 position = origin + new Vector3(ring.x, UnityEngine.Random.Range(-0.25f, 0.4f) * radius * 0.5f, ring.y);

                // The first effect of each tick always sits at the origin.
                if (i == 0)
                {
                    position = origin;
                }

                // Super effects are 1.5 times larger.
                float scale = Mathf.Lerp(StaticValues.chaosBlastExplosionMinSize, StaticValues.chaosBlastExplosionMaxSize, UnityEngine.Random.value) * (isSuper ? 1.5f : 1f);
                EffectManager.SpawnEffect(Assets.chaosBlastExplosionEffect, new EffectData
                {
                    origin = position,
                    scale = scale
                }, false);
            }
        }

        private void UpdateAreaIndicator(float radius)
        {
            if (Assets.chaosBlastAreaIndicator)
            {
                // Created on first use as a local object and destroyed in OnExit.
                if (!areaIndicator)
                {
                    areaIndicator = UnityEngine.Object.Instantiate(Assets.chaosBlastAreaIndicator, origin, Quaternion.identity);
                }

                areaIndicator.transform.position = origin;
                areaIndicator.transform.localScale = Vector3.one * radius * StaticValues.chaosBlastIndicatorScale;
                // Turns 25 degrees per second, wrapped at 360 so the angle stays bounded.
                indicatorSpin = (indicatorSpin + indicatorSpinSpeed * Time.fixedDeltaTime) % 360f;
                areaIndicator.transform.rotation = Quaternion.AngleAxis(indicatorSpin, indicatorSpinAxis);
            }
        }

        private void SetResistance(float value)
        {
            if (controller)
            {
                controller.blastResistance = value;
            }
        }

        private void PauseSpecialCooldown()
        {
            // Zeroing the stopwatch each tick stops the special from recharging; only the
            // authority does this.
            if (isAuthority && skillLocator && skillLocator.special)
            {
                skillLocator.special.rechargeStopwatch = 0f;
            }
        }

        public override void OnExit()
        {
            if (areaIndicator)
            {
                UnityEngine.Object.Destroy(areaIndicator);
            }

            if (cameraTargetParams)
            {
                cameraTargetParams.RemoveParamsOverride(cameraHandle, 0.8f);
            }

            // Resistance and the super flag are reset whether the state finished or was
            // interrupted.
            SetResistance(0f);

            if (controller)
            {
                controller.superBlast = false;
            }

            // Checked first, so the buff is removed only while it is still present.
            if (NetworkServer.active && characterBody.HasBuff(Buffs.chaosBlastBuff))
            {
                characterBody.RemoveBuff(Buffs.chaosBlastBuff);
            }

            characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            PlayAnimation("FullBody, Override", "BufferEmpty");
            ShadowAnimator.Stop(GetModelTransform());
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only death can interrupt the blast.
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written and read in the same order: power, origin, isSuper.
            writer.Write(power);
            writer.Write(origin);
            writer.Write(isSuper);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            power = reader.ReadSingle();
            origin = reader.ReadVector3();
            isSuper = reader.ReadBoolean();
        }
    }
}
