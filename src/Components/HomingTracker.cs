/*
 * Chooses the homing-attack target for its body and drives the lock-on reticle, ten times per
 * second. Each tick it first skips work and clears the reticle while the Body state machine is
 * boosting, dying as ShadowDeath or transforming; otherwise EnemiesNearby runs a short sphere
 * search ahead of the body, then SearchForTarget runs a narrow cone search along the aim ray and
 * falls back to the sphere result. That order matters because the fallback reads the nearbyTarget
 * the sphere search just set. The reticle is pointed at the target only when CanHomingAttack
 * holds, and other code can read the chosen targets, range and speed.
 */
using HedgehogUtils.Boost.EntityStates;
using HedgehogUtils.Forms.EntityStates;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.SkillStates;
using RoR2;
using System.Linq;
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    [RequireComponent(typeof(InputBankTest))]
    [RequireComponent(typeof(CharacterBody))]
    [RequireComponent(typeof(TeamComponent))]
    public class HomingTracker : MonoBehaviour
    {
        Indicator indicator;
        CharacterBody characterBody;
        InputBankTest inputBank;
        TeamComponent teamComponent;
        EntityStateMachine bodyState;

        HurtBox trackingTarget;
        HurtBox trackingTargetLaunched;
        HurtBox nearbyTarget;

        public bool isTrackingTargetClose;
        public bool enemiesNearby;

        float trackerUpdateStopwatch;
        /// <summary>
        /// Ten updates per second means a search every 0.1 seconds.
        /// </summary>
        float trackerUpdateFrequency = 10f;
        BullseyeSearch search;
        SphereSearch sphereSearch;

        public static readonly Color reticleColor = ShadowColors.boost;
        public static readonly Color reticleColor2 = ShadowColors.powerBoost;
        /// <summary>
        /// Colours are kept here so a SetColors call made before the reticle exists is applied
        /// later in InitializeIndicator.
        /// </summary>
        Color pendingColor = reticleColor;
        Color pendingColor2 = reticleColor2;

        // HedgehogUtils' lock-on reticle, found on the indicator's visualizer instance.
        HedgehogUtils.Miscellaneous.LockOnIndicator lockOnIndicator;
        bool  lockOnIndicatorFound = false;
        Transform previousTarget;

        void Awake()
        {
            // Uses the HedgehogUtils reticle, then this mod's indicator, then the Huntress
            // tracking indicator.
            GameObject visualizerPrefab = HedgehogUtils.Assets.lockOnIndicator;
            if (!visualizerPrefab)
                visualizerPrefab = Modules.Assets.homingIndicatorPrefab
                    ? Modules.Assets.homingIndicatorPrefab
                    : LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator");
            indicator = new Indicator(gameObject, visualizerPrefab);
        }

        void InitializeIndicator()
        {
            lockOnIndicator = indicator.visualizerInstance ?
                                indicator.visualizerInstance.GetComponent<HedgehogUtils.Miscellaneous.LockOnIndicator>() : null;
            // Marked found even when the component is missing, so the lookup is made only once.
            lockOnIndicatorFound = true;

            if (lockOnIndicator)
                lockOnIndicator.SetColors(pendingColor, pendingColor2);
        }

        public void SetColors(Color color, Color color2)
        {
            pendingColor = color;
            pendingColor2 = color2;
            if (lockOnIndicator)
                lockOnIndicator.SetColors(color, color2);
        }

        // Moves the indicator and plays the lock-on sound when the target changes.
        void SetIndicatorTarget(Transform target)
        {
            // The visualizer instance may not exist yet at Awake, so the reticle lookup waits
            // until the first time it does.
            if (!lockOnIndicatorFound && indicator.hasVisualizer) InitializeIndicator();
            indicator.targetTransform = target;
            // The sound plays only on a switch to a non-null target; since previousTarget also
            // records null, losing and regaining the same target plays it again.
            if (lockOnIndicator && target && target != previousTarget)
            {
                lockOnIndicator.UpdateTarget();
                Util.PlaySound("Play_hedgehogutils_lockon", gameObject);
            }
            previousTarget = target;
        }

        void Start()
        {
            characterBody = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            teamComponent = GetComponent<TeamComponent>();
            bodyState = EntityStateMachine.FindByCustomName(gameObject, "Body");
            search = new BullseyeSearch();
            sphereSearch = new SphereSearch();
        }

        // Main target to attack later
        public HurtBox GetTrackingTarget() => trackingTarget;
        public HurtBox GetTrackingTarget(bool allowTargetingLaunched)
        {
            // A launched target is preferred only when the caller allows it; otherwise the regular
            // target is returned.
            if (allowTargetingLaunched && trackingTargetLaunched) return trackingTargetLaunched;

            return trackingTarget;
        }

        void OnEnable()
        {
            indicator.active = true;
        }

        void OnDisable()
        {
            indicator.active = false;
        }

        void FixedUpdate()
        {
            trackerUpdateStopwatch += Time.fixedDeltaTime;
            if (trackerUpdateStopwatch >= 1f / trackerUpdateFrequency)
            {
                trackerUpdateStopwatch = 0f;
                var currentState = bodyState.state.GetType();
                // IsAssignableFrom also matches subclasses of Boost and TransformationBase, while
                // ShadowDeath must match exactly.
                if (typeof(Boost).IsAssignableFrom(currentState) 
                    || currentState == typeof(ShadowDeath)
                    || typeof(TransformationBase).IsAssignableFrom(currentState))
                {
                    SetIndicatorTarget(null);
                    return;
                }
                EnemiesNearby();
                SearchForTarget(inputBank.GetAimRay());
                SetIndicatorTarget(CanHomingAttack() ? trackingTarget.transform : null);

            }
        }

        void SearchForTarget(Ray aimRay)
        {
            search.teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex);
            search.filterByLoS = true;
            search.searchOrigin = aimRay.origin;
            search.searchDirection = aimRay.direction;
            search.sortMode = BullseyeSearch.SortMode.Angle;
            search.maxDistanceFilter = MaxRange();
            search.minDistanceFilter = 0f;
            // Only hurt boxes within 12 degrees of the aim ray are kept, sorted by angle, so the
            // first result is the one nearest the crosshair.
            search.maxAngleFilter = 12f;
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            
            trackingTargetLaunched = search.GetResults().FirstOrDefault(hurt => hurt && hurt.healthComponent
                && hurt.healthComponent.body && hurt.healthComponent.alive && hurt.healthComponent.body.HasBuff(HedgehogUtils.Buffs.launchedBuff));

            trackingTarget = search.GetResults().FirstOrDefault(hurt => hurt && hurt.healthComponent 
                && hurt.healthComponent.body && hurt.healthComponent.alive);

            // A target counts as close within 8 units; if there is none, isTrackingTargetClose
            // keeps its old value, but CanHoming is false then anyway.
            if (trackingTarget != null)
            {
                isTrackingTargetClose = 8f >= Vector3.Magnitude(characterBody.transform.position - trackingTarget.transform.position);
            }
            else if (nearbyTarget != null)
            {
                // The sphere fallback is always marked close, so it can satisfy CanHoming but
                // never CanHomingAttack.
                trackingTarget = nearbyTarget;
                isTrackingTargetClose = true;
            }
        }

        public void EnemiesNearby()
        {
            // The sphere is centred offset along the aim direction with radius 5 and keeps only
            // enemy-team hurt boxes.
            sphereSearch.origin = characterBody.transform.position + inputBank.aimDirection;
            sphereSearch.radius = 5f;
            sphereSearch.mask = LayerIndex.entityPrecise.mask;
            sphereSearch.RefreshCandidates();
            sphereSearch.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamComponent.teamIndex));
            nearbyTarget = sphereSearch.GetHurtBoxes().FirstOrDefault();

            // Set before the behind check, so an enemy behind the body still counts as nearby and
            // still blocks CanHomingAttack.
            enemiesNearby = nearbyTarget;
            // If it's behind us then it isn't nearby don't consider it
            if (nearbyTarget)
            {
                // A dot product below -0.2 means the enemy lies more than about 101.5 degrees from
                // the aim direction.
                if (Vector3.Dot((nearbyTarget.transform.position - characterBody.transform.position).normalized, inputBank.GetAimRay().direction) < -0.2f)
                {
                    nearbyTarget = null;
                }
            }
        }

        public bool CanHoming()
        {
            return characterBody.moveSpeed > 0 && trackingTarget != null;
        }

        public bool CanHomingAttack()
        {
            // The reticle needs a target, no enemy in the sphere search and a target farther than
            // 8 units.
            return CanHoming() && !enemiesNearby && !isTrackingTargetClose;
        }

        public float MaxRange()
        {
            // When not sprinting, moveSpeed is scaled by the sprint multiplier, e.g. moveSpeed 7
            // with multiplier 1.45 gives 10.15, so under Chaos Mode the range is 15 + 10.15 × 2.5
            // ≈ 40.4 before any Uninhibited multiplier.
            float speed = characterBody.moveSpeed * (characterBody.isSprinting ? 1f : characterBody.sprintingSpeedMultiplier);
            float range = characterBody.HasBuff(Modules.Buffs.chaosModeBuff)
                ? (15f + speed * 2.5f)
                : (Modules.StaticValues.homingBaseRange + speed * Modules.StaticValues.homingRangePerSpeed);
            if (characterBody.HasBuff(Modules.Buffs.uninhibitedBuff)) range *= Modules.StaticValues.uninhibitedHomingRangeMultiplier;
            return range;
        }

        public float Speed()
        {
            // Uses the same sprint-adjusted speed as MaxRange, multiplied by 5.
            return characterBody.moveSpeed * 5f * (characterBody.isSprinting ? 1f : characterBody.sprintingSpeedMultiplier);
        }
    }
}
