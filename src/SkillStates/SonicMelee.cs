/*
 * Runs one swing of a chained melee combo as an entity state. OnEnter sizes the swing from the
 * attack speed stat, turns the body toward the flattened aim, picks the clip and builds one
 * OverlapAttack. FixedUpdate opens a hit window from 30% to 70% of the duration and fires that
 * attack every tick on the authority. When the duration runs out, the authority either makes a new
 * state of the same runtime type with the next swingIndex or returns to the main state. Subclasses
 * change the launch weight and push force and hook OnAttackStart and OnHit.
 */
using System.Collections.Generic;
using EntityStates;
using HedgehogUtils.Launch;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// One hit of the 5-hit combo: punch, kick, punch, kick (other variant), final kick. Holding
    /// Primary chains into the next hit; the 5th hit marks and launches.
    /// </summary>
    public class SonicMelee : BaseSkillState
    {
        /// <summary>
        /// Set by whoever creates the state, before OnEnter; OnEnter clamps it to 0..4.
        /// </summary>
        public int swingIndex;

        protected const int comboLength = 5;
        /// <summary>
        /// With comboLength 5, only swingIndex 4 counts as the finisher.
        /// </summary>
        protected bool isFinalHit => swingIndex >= comboLength - 1;
        protected virtual LaunchWeight launchWeight => LaunchWeight.Lightweight;
        protected virtual float launchPushForce => 250f;

        /// <summary>
        /// With a duration of 0.5 s, the hit window runs from 0.15 s to 0.35 s.
        /// </summary>
        private const float attackStartFraction = 0.3f;
        private const float attackEndFraction = 0.7f;

        protected float duration;
        protected OverlapAttack attack;
        private bool attackStarted;
        private bool hitSomething;
        private bool chainQueued;
        private Vector3 startVelocity;
        private readonly List<HurtBox> hitResults = new List<HurtBox>();

        public override void OnEnter()
        {
            base.OnEnter();
            // Keeps any out-of-range index inside the combo, so the finisher check and the clip
            // choice stay valid.
            swingIndex = Mathf.Clamp(swingIndex, 0, comboLength - 1);
            // Higher attack speed shortens the swing: a base of 0.5 with attackSpeedStat 1.25
            // gives 0.4 s.
            duration = (isFinalHit ? StaticValues.finalMeleeBaseSpeed : StaticValues.meleeBaseSpeed) / attackSpeedStat;
            // Kept for ShadowHover, which drifts from this velocity while airborne.
            startVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;

            characterBody.SetAimTimer(duration + 1f);
            if (isAuthority && characterDirection && inputBank)
            {
                Vector3 aim = inputBank.aimDirection;
                aim.y = 0f;
                // A near-vertical aim has a flat length under 0.1, so the current facing is kept
                // rather than snapping to a noisy direction.
                if (aim.sqrMagnitude > 0.01f) characterDirection.forward = aim.normalized;
            }

            Transform model = GetModelTransform();
            // Hits 2 and 4 are both kicks; the 4th uses the other kick clip.
            ShadowAnimator.SetKickVariant(model, swingIndex == 3);
            PlayAnimation("FullBody, Override", AnimationName(), "Slash.playbackRate", duration, 0.05f);

            // Crit is rolled once here, so every target this swing hits shares the same result.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = (isFinalHit ? StaticValues.finalMeleeDamageCoefficient : StaticValues.meleeDamageCoefficient) * damageStat,
                procCoefficient = StaticValues.meleeProcCoefficient,
                isCrit = RollCrit(),
                hitBoxGroup = FindHitBoxGroup("Sword"),
                hitEffectPrefab = Assets.sonicBoomImpactEffect,
                pushAwayForce = isFinalHit ? 1500f : 300f,
                damageType = DamageTypeCombo.GenericPrimary
            };
            if (isFinalHit) DamageAPI.AddModdedDamageType(ref attack.damageType, DamageTypes.chaosMarkFinisher);
        }

        /// <summary>
        /// Indices 0 and 2 are punches, 1 and 3 are kicks, and 4 is the final kick.
        /// </summary>
        protected bool isPunch => !isFinalHit && swingIndex % 2 == 0;

        private string AnimationName()
        {
            if (isFinalHit) return "FinalKick";
            return isPunch ? "Punch" : "Kick";
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // In the air the combo hangs, drifting slowly instead of falling.
            if (characterMotor && !characterMotor.isGrounded) ShadowHover.Apply(this, startVelocity, fixedAge);

            // Latches a tap during the swing, so a press released before the end still chains.
            if (inputBank && inputBank.skill1.justPressed) chainQueued = true;

            // The flag makes the sound, the effect and OnAttackStart run once. There is no
            // authority check, so every peer runs them.
            if (!attackStarted && fixedAge >= duration * attackStartFraction)
            {
                attackStarted = true;
                Util.PlaySound(isFinalHit ? "Play_sonicthehedgehog_strong_swing" : "Play_sonicthehedgehog_swing", gameObject);
                EffectManager.SimpleMuzzleFlash(Assets.sonicBoomKickEffect, gameObject, "SwingCenter", false);
                OnAttackStart();
            }

            if (isAuthority && attackStarted && fixedAge <= duration * attackEndFraction)
            {
                // Cleared each tick so that OnHit gets only what this tick's Fire reported.
                hitResults.Clear();
                if (attack.Fire(hitResults)) OnHit(hitResults);
            }

            // Only the authority picks the next state; the state machine passes that choice on to
            // the other peers.
            if (isAuthority && fixedAge >= duration)
            {
                HomingTracker tracker = GetComponent<HomingTracker>();
                // A distant target ends the combo so the skill can pick the homing attack.
                if (inputBank && (inputBank.skill1.down || chainQueued) && !(tracker && tracker.CanHomingAttack()))
                {
                    // After the finisher the combo starts over.
                    SonicMelee next = (SonicMelee)System.Activator.CreateInstance(GetType());
                    // Index trace: 0, 1, 2, 3, 4, then back to 0. GetType keeps the subclass, so a
                    // super combo stays super.
                    next.swingIndex = isFinalHit ? 0 : swingIndex + 1;
                    outer.SetNextState(next);
                }
                else
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        /// <summary>
        /// Runs once per hit on every peer when the swing comes out.
        /// </summary>
        protected virtual void OnAttackStart() { }

        protected virtual void OnHit(List<HurtBox> hurtBoxes)
        {
            // The hit sound plays once per swing, however many ticks land.
            if (!hitSomething)
            {
                hitSomething = true;
                Util.PlaySound("Play_sonicthehedgehog_melee_hit", gameObject);
            }
            // Only the finisher launches, and only on the server.
            if (!isFinalHit || !NetworkServer.active) return;

            Vector3 direction = characterDirection ? characterDirection.forward : transform.forward;
            // Adds half a unit of lift. A flat forward of (1,0,0) becomes about (0.894, 0.447, 0),
            // roughly 27 degrees upward.
            direction = (direction.normalized + Vector3.up * 0.5f).normalized;
            foreach (HurtBox hurtBox in hurtBoxes)
            {
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (LaunchManager.CanLaunch(victim, launchWeight))
                {
                    LaunchManager.Launch(victim.body, characterBody, direction, launchPushForce);
                }
            }
        }

        public override void OnExit()
        {
            // Clears the override layer, so an interrupted swing leaves no pose behind.
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Other skills may cut the combo once the hit is out.
            return fixedAge >= duration * attackEndFraction ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // One byte is enough, since the index stays within 0..4.
            writer.Write((byte)swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadByte();
        }
    }
}
