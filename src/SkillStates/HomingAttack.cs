using System.Collections.Generic;
using EntityStates;
using HedgehogUtils.Launch;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Curls into a ball and dashes at the tracked target with ball armor, hits it with the "Ball"
    /// hitbox, launches it, bounces off into a trick and ends after a short end lag. In Chaos Mode
    /// (or always, for the super version) it first teleports next to the target.
    /// </summary>
    public class HomingAttack : BaseSkillState
    {
        /// <summary>
        /// Set by the skill def when it has a target; otherwise read from the HomingTracker.
        /// </summary>
        public HurtBox target;

        protected virtual float launchPushForce => 250f;
        protected virtual float baseHomingAttackEndLag => 0.3f;
        protected virtual bool alwaysTeleport => false;
        // The super version (the one that always teleports) launches mediumweight, like the super melee.
        protected virtual LaunchWeight launchWeight => alwaysTeleport ? LaunchWeight.Mediumweight : LaunchWeight.Lightweight;

        private const float maxDashTime = 1.2f;
        private const float minSpeed = 40f;
        private const float bounceSpeed = 12f;

        private OverlapAttack attack;
        private float speed;
        private float endLag;
        private bool hit;
        private float hitTime;
        private bool hasBallBuff;
        private readonly List<HurtBox> hitResults = new List<HurtBox>();

        public override void OnEnter()
        {
            base.OnEnter();
            HomingTracker tracker = GetComponent<HomingTracker>();
            if (!target && tracker) target = tracker.GetTrackingTarget(true);

            // Faster with move speed; for example move speed 7 unsprinted gives 7 x 5 x 1.45.
            speed = Mathf.Max(minSpeed, tracker ? tracker.Speed() : moveSpeedStat * 5f);
            endLag = baseHomingAttackEndLag / attackSpeedStat;

            if (NetworkServer.active)
            {
                characterBody.AddBuff(Buffs.ballBuff);
                hasBallBuff = true;
            }
            if (modelAnimator) modelAnimator.SetBool("isBall", true);
            PlayAnimation("FullBody, Override", "BufferEmpty");
            Util.PlaySound("Play_sonicthehedgehog_homing_attack", gameObject);
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = StaticValues.homingAttackDamageCoefficient * damageStat,
                procCoefficient = StaticValues.homingAttackProcCoefficient,
                isCrit = RollCrit(),
                hitBoxGroup = FindHitBoxGroup("Ball"),
                hitEffectPrefab = Assets.sonicBoomImpactEffect,
                damageType = DamageTypeCombo.GenericPrimary
            };

            if (isAuthority && target)
            {
                ChaosModeHoming.TryTeleport(this, characterBody, characterMotor, target, alwaysTeleport);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (hit)
            {
                if (isAuthority && fixedAge >= hitTime + endLag) outer.SetNextStateToMain();
                return;
            }

            bool targetAlive = target && target.healthComponent && target.healthComponent.alive;
            if (!targetAlive || fixedAge >= maxDashTime)
            {
                // Lost the target or never reached it: stop where we are.
                if (isAuthority)
                {
                    if (characterMotor) characterMotor.velocity *= 0.25f;
                    outer.SetNextStateToMain();
                }
                return;
            }

            Vector3 toTarget = target.transform.position - BallCenter();
            Vector3 direction = toTarget.sqrMagnitude > 0.0001f ? toTarget.normalized : characterDirection.forward;
            if (characterMotor)
            {
                // Never overshoots: the last step only covers what is left.
                characterMotor.velocity = direction * Mathf.Min(speed, toTarget.magnitude / Time.fixedDeltaTime);
            }
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (characterDirection && flat.sqrMagnitude > 0.01f) characterDirection.forward = flat.normalized;

            if (isAuthority)
            {
                hitResults.Clear();
                if (attack.Fire(hitResults)) OnHit(hitResults, direction);
            }
        }

        /// <summary>
        /// The dash steers the ball hitbox's centre onto the target, falling back to the body's core.
        /// </summary>
        private Vector3 BallCenter()
        {
            HitBoxGroup group = attack.hitBoxGroup;
            if (group && group.hitBoxes != null && group.hitBoxes.Length > 0 && group.hitBoxes[0])
                return group.hitBoxes[0].transform.position;
            return characterBody.corePosition;
        }

        protected virtual void OnHit(List<HurtBox> hurtBoxes, Vector3 direction)
        {
            hit = true;
            hitTime = fixedAge;
            Util.PlaySound("Play_sonicthehedgehog_homing_impact", gameObject);

            if (NetworkServer.active)
            {
                Vector3 launchDirection = (new Vector3(direction.x, 0f, direction.z).normalized + Vector3.up).normalized;
                foreach (HurtBox hurtBox in hurtBoxes)
                {
                    HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                    if (LaunchManager.CanLaunch(victim, launchWeight))
                    {
                        LaunchManager.Launch(victim.body, characterBody, launchDirection, launchPushForce);
                    }
                }
            }

            // Bounce up off the target; the ball pose gives way to an airborne trick.
            if (characterMotor) characterMotor.velocity = Vector3.up * bounceSpeed;
            if (modelAnimator) modelAnimator.SetBool("isBall", false);
            ShadowAnimator.PlayRandomTrick(characterBody);
            RemoveBallBuff();
        }

        private void RemoveBallBuff()
        {
            if (hasBallBuff && NetworkServer.active)
            {
                characterBody.RemoveBuff(Buffs.ballBuff);
                hasBallBuff = false;
            }
        }

        public override void OnExit()
        {
            RemoveBallBuff();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return hit ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(target ? target.gameObject : null);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            GameObject targetObject = reader.ReadGameObject();
            target = targetObject ? targetObject.GetComponent<HurtBox>() : null;
        }
    }
}
