/*
 * Adds a ram to the boost: after NewBoost's own step, ThunderousBoostAttack searches a sphere
 * around the body's core for enemy hurtboxes, then damages and launches each one. A per-victim
 * timestamp table throttles repeat hits. Each state instance owns its own attack object, so the
 * table starts empty on every boost.
 */
using System.Collections.Generic;
using EntityStates;
using HedgehogUtils.Launch;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Thunderous Boost (Ancient Scepter): the boost rams enemies it runs into.
    /// </summary>
    public class NewScepterBoost : NewBoost
    {
        /// <summary>
        /// Created with the state, so hit times from an earlier boost do not carry over.
        /// </summary>
        private readonly ThunderousBoostAttack ram = new ThunderousBoostAttack();

        public override void FixedUpdate()
        {
            // Runs after the base boost step.
            base.FixedUpdate();
            ram.FixedUpdate(this);
        }
    }

    /// <summary>
    /// Shared by both scepter boosts: every enemy within reach takes 900% (scaled up by move speed
    /// above defaultPowerBoostSpeed) and is launched, at most once per scepterBoostICD each.
    /// </summary>
    internal class ThunderousBoostAttack
    {
        private const float radius = 3f;
        private const float launchPushForce = 300f;

        /// <summary>
        /// Keyed by HealthComponent; entries are never removed, they only live as long as the
        /// state.
        /// </summary>
        private readonly Dictionary<HealthComponent, float> lastHitTime = new Dictionary<HealthComponent, float>();
        private readonly List<HurtBox> hurtBoxes = new List<HurtBox>();

        public void FixedUpdate(BaseState state)
        {
            CharacterBody body = state.characterBody;
            // Damage is dealt by the server only.
            if (!NetworkServer.active || !body || !body.teamComponent) return;

            hurtBoxes.Clear();
            // Keeping distinct entities means a body with several hurtboxes is hit at most once
            // per step.
            new SphereSearch { origin = body.corePosition, radius = radius, mask = LayerIndex.entityPrecise.mask, queryTriggerInteraction = QueryTriggerInteraction.UseGlobal }
                .RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(body.teamComponent.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(hurtBoxes);

            // The push direction is the horizontal velocity; below a speed of 0.1 (squared 0.01)
            // it falls back to the body's facing.
            Vector3 forward = state.characterMotor ? state.characterMotor.velocity : Vector3.zero;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.01f ? forward.normalized : body.transform.forward;
            // Example: move speed 36 against 24 deals 1.5 x 900% = 1350%; slower never deals less.
            float speedScale = Mathf.Max(1f, body.moveSpeed / StaticValues.defaultPowerBoostSpeed);

            foreach (HurtBox hurtBox in hurtBoxes)
            {
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                // Skips missing or dead victims and the attacker itself.
                if (!victim || !victim.alive || victim.body == body) continue;
                // With an ICD of d, a victim hit at time t is next hit at t + d or later.
                if (lastHitTime.TryGetValue(victim, out float last) && Time.fixedTime - last < StaticValues.scepterBoostICD) continue;
                // Stamped before the damage, so the entry stays even if this hit kills.
                lastHitTime[victim] = Time.fixedTime;

                DamageInfo damageInfo = new DamageInfo
                {
                    attacker = body.gameObject,
                    inflictor = body.gameObject,
                    damage = StaticValues.scepterBoostDamageCoefficient * speedScale * body.damage,
                    crit = Util.CheckRoll(body.crit, body.master),
                    procCoefficient = StaticValues.scepterBoostProcCoefficient,
                    position = hurtBox.transform.position,
                    force = forward * 1000f,
                    damageType = DamageTypeCombo.GenericUtility,
                    damageColorIndex = DamageColorIndex.Default
                };
                // TakeDamage alone does not trigger on-hit effects, so the two GlobalEventManager
                // calls follow it.
                victim.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
                // The impact effect is skipped when its prefab did not load.
                if (Assets.sonicBoomImpactEffect)
                    EffectManager.SimpleEffect(Assets.sonicBoomImpactEffect, hurtBox.transform.position, Util.QuaternionSafeLookRotation(forward), true);

                // Lighter launch weights are covered too.
                if (LaunchManager.CanLaunch(victim, LaunchWeight.Heavyweight))
                {
                    // Forward (1,0,0) plus half up gives (1,0.5,0), normalized about
                    // (0.89,0.45,0): roughly 27 degrees upward.
                    LaunchManager.Launch(victim.body, body, (forward + Vector3.up * 0.5f).normalized, launchPushForce);
                }
            }
        }
    }
}
