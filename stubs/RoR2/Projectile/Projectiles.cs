// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo { public Collider collider; public Vector3 estimatedPointOfImpact, estimatedImpactNormal; internal HurtBox hurtBox; }
    public interface IProjectileImpactBehavior { void OnProjectileImpact(ProjectileImpactInfo impactInfo); }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndexInternal = TeamIndex.None;
        public TeamIndex teamIndex { get => teamIndexInternal; set => teamIndexInternal = value; }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public float procCoefficient = 1f, radius = 0.5f;
        public string startSound;
        public bool allowPrediction = true, canImpactOnTrigger;
        public GameObject owner;
        public ProjectileGhostController ghost { get; private set; }
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        bool impacted;
        void Start()
        {
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
            if (ghostPrefab)
            {
                var g = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }
        internal float HitRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z));
        internal static float SegmentDistance(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float l = ab.sqrMagnitude;
            float t = l > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / l) : 0f;
            return Vector3.Distance(a + ab * t, p);
        }
        internal IEnumerable<HurtBox> EnemiesAlong(Vector3 from, Vector3 to, float r)
        {
            var ownerHc = owner ? owner.GetComponent<HealthComponent>() : null;
            var team = teamFilter ? teamFilter.teamIndex : TeamComponent.GetObjectTeam(owner);
            var seen = new HashSet<HealthComponent>();
            return HurtBox.Targets().Where(h => h.healthComponent != ownerHc && FriendlyFireManager.ShouldDirectHitProceed(h.healthComponent, team)
                && SegmentDistance(from, to, h.transform.position) <= r + h.radius)
                .OrderBy(h => (h.transform.position - from).sqrMagnitude).Where(h => seen.Add(h.healthComponent)).ToList();
        }
        /// <summary>
        /// The game's controller finds impacts through physics collisions. This stub instead sweeps
        /// the segment just moved for hurtbox positions within HitRadius, treats y &lt;= 0 as
        /// hitting the ground, and impacts at most once.
        /// </summary>
        internal void OnMoved(Vector3 from, Vector3 to)
        {
            if (impacted) return;
            var behaviours = GetComponents<IProjectileImpactBehavior>();
            if (behaviours.Length == 0) return;
            var h = EnemiesAlong(from, to, HitRadius).FirstOrDefault();
            ProjectileImpactInfo info;
            if (h) info = new ProjectileImpactInfo { hurtBox = h, estimatedPointOfImpact = h.transform.position, estimatedImpactNormal = -(to - from).normalized };
            else if (to.y <= 0f) info = new ProjectileImpactInfo { estimatedPointOfImpact = new Vector3(to.x, 0f, to.z), estimatedImpactNormal = Vector3.up };
            else return;
            impacted = true;
            foreach (var b in behaviours) b.OnProjectileImpact(info);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 10f, lifetime = 5f;
        public bool updateAfterFiring, enableVelocityOverLifetime;
        public AnimationCurve velocityOverLifetime;
        public GameObject lifetimeExpiredEffect;
        float stopwatch;
        Vector3 velocity;
        void Start() { velocity = transform.forward * desiredForwardSpeed; }
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            stopwatch += dt;
            float speed = desiredForwardSpeed * (enableVelocityOverLifetime && velocityOverLifetime != null ? velocityOverLifetime.Evaluate(stopwatch / Mathf.Max(0.01f, lifetime)) : 1f);
            if (updateAfterFiring || enableVelocityOverLifetime) velocity = transform.forward * speed;
            // This stub moves the transform directly each fixed step, while the game's
            // ProjectileSimple drives a Rigidbody's velocity.
            Vector3 from = transform.position, to = from + velocity * dt;
            transform.position = to;
            var c = GetComponent<ProjectileController>();
            if (c) c.OnMoved(from, to);
            if (stopwatch > lifetime)
            {
                if (lifetimeExpiredEffect) EffectManager.SimpleEffect(lifetimeExpiredEffect, transform.position, transform.rotation, true);
                Destroy(gameObject);
            }
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform, predictionTransform;
        public bool inheritScaleFromProjectile;
        void Update()
        {
            var t = authorityTransform ? authorityTransform : predictionTransform;
            if (!t) { Destroy(gameObject); return; }
            transform.position = t.position; transform.rotation = t.rotation;
            if (inheritScaleFromProjectile) transform.localScale = t.localScale;
        }
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius = 1f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, childrenDamageCoefficient;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public AttackerFiltering blastAttackerFiltering;
        public GameObject explosionEffect, childrenProjectilePrefab;
        public int childrenCount;
        public bool fireChildren;
        public event Action<BlastAttack> OnModifyBlastAttack;
        public BlastAttack.Result lastResult;
        public void DetonateServer()
        {
            var c = GetComponent<ProjectileController>();
            var d = GetComponent<ProjectileDamage>();
            var tf = GetComponent<TeamFilter>();
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            var blast = new BlastAttack
            {
                position = transform.position, radius = blastRadius, attacker = c ? c.owner : null, inflictor = gameObject,
                teamIndex = tf ? tf.teamIndex : TeamIndex.None, baseDamage = (d ? d.damage : 0f) * blastDamageCoefficient,
                baseForce = d ? d.force : 0f, bonusForce = bonusBlastForce, crit = d && d.crit, procCoefficient = (c ? c.procCoefficient : 1f) * blastProcCoefficient,
                falloffModel = falloffModel, damageColorIndex = d ? d.damageColorIndex : DamageColorIndex.Default, damageType = d ? d.damageType : default,
                attackerFiltering = blastAttackerFiltering
            };
            OnModifyBlastAttack?.Invoke(blast);
            lastResult = blast.Fire();
        }
    }

    public class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public float lifetime, lifetimeAfterImpact, lifetimeRandomOffset, offsetForLifetimeExpiredSound;
        public bool destroyOnEnemy = true, destroyOnWorld, timerAfterImpact;
        float stopwatch, stopwatchAfterImpact;
        bool hasImpact, alive = true;
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            stopwatch += dt;
            if (timerAfterImpact && hasImpact) stopwatchAfterImpact += dt;
            if (stopwatch >= lifetime + lifetimeRandomOffset && (!timerAfterImpact || !hasImpact) || timerAfterImpact && hasImpact && stopwatchAfterImpact >= lifetimeAfterImpact) alive = false;
            if (!alive && NetworkServer.active) { alive = true; enabled = false; DetonateServer(); Destroy(gameObject); }
        }
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            if (impactEffect) EffectManager.SimpleEffect(impactEffect, impactInfo.estimatedPointOfImpact, Util.QuaternionSafeLookRotation(impactInfo.estimatedImpactNormal), true);
            if (impactInfo.hurtBox ? destroyOnEnemy : destroyOnWorld) alive = false;
            hasImpact = true;
        }
    }

    public class ProjectileInflictTimedBuff : MonoBehaviour, IProjectileImpactBehavior
    {
        public BuffDef buffDef;
        public float duration;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            var body = impactInfo.hurtBox && impactInfo.hurtBox.healthComponent ? impactInfo.hurtBox.healthComponent.body : null;
            if (body && buffDef) body.AddTimedBuff(buffDef, duration);
        }
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f, overlapProcCoefficient = 1f, resetInterval = -1f;
        public int maximumOverlapTargets = 100;
        public GameObject impactEffect;
        public Vector3 forceVector;
        public UnityEvent onServerHit;
        readonly List<HealthComponent> hit = new List<HealthComponent>();
        float resetTimer;
        Vector3 lastPos;
        bool started;
        void Start() { lastPos = transform.position; started = true; }
        /// <summary>
        /// The game runs an OverlapAttack against the HitBoxGroup's boxes. This stub treats them as
        /// one sphere, using half the largest hitbox scale as the radius, or 0.5 if there are no
        /// boxes, swept from the last position.
        /// </summary>
        float HitRadius()
        {
            float r = 0f;
            foreach (var g in GetComponentsInChildren<HitBoxGroup>())
                foreach (var b in g.hitBoxes) if (b) { var s = b.transform.lossyScale * 0.5f; r = Mathf.Max(r, Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
            return r > 0f ? r : 0.5f;
        }
        void FixedUpdate()
        {
            if (!started || !NetworkServer.active) return;
            if (resetInterval > 0f && (resetTimer += Time.fixedDeltaTime) >= resetInterval) { resetTimer = 0f; hit.Clear(); }
            var c = GetComponent<ProjectileController>();
            var d = GetComponent<ProjectileDamage>();
            Vector3 from = lastPos, to = transform.position;
            lastPos = to;
            if (!c) return;
            foreach (var h in c.EnemiesAlong(from, to, HitRadius()))
            {
                if (hit.Count >= maximumOverlapTargets) break;
                if (hit.Contains(h.healthComponent)) continue;
                hit.Add(h.healthComponent);
                var di = new DamageInfo
                {
                    attacker = c.owner, inflictor = gameObject, damage = (d ? d.damage : 0f) * damageCoefficient, crit = d && d.crit,
                    procCoefficient = c.procCoefficient * overlapProcCoefficient, position = h.transform.position, force = forceVector + (d ? transform.forward * d.force : Vector3.zero),
                    damageType = d ? d.damageType : default, damageColorIndex = d ? d.damageColorIndex : DamageColorIndex.Default
                };
                if (impactEffect) EffectManager.SimpleEffect(impactEffect, di.position, transform.rotation, true);
                h.healthComponent.TakeDamage(di);
                GlobalEventManager.instance.OnHitEnemy(di, h.healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(di, h.healthComponent.gameObject);
                onServerHit?.Invoke();
            }
        }
    }

    public class ProjectileTargetComponent : MonoBehaviour { public Transform target; }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange = 20f, lookCone, targetSearchInterval = 0.1f, flierAltitudeTolerance = float.PositiveInfinity;
        public bool onlySearchIfNoTarget, allowTargetLoss = true, testLoS, ignoreAir;
        float timer;
        /// <summary>
        /// testLoS, ignoreAir and flierAltitudeTolerance are never read here, while the game's
        /// finder applies them when it filters targets.
        /// </summary>
        void FixedUpdate()
        {
            if ((timer -= Time.fixedDeltaTime) > 0f) return;
            timer = targetSearchInterval;
            var tc = GetComponent<ProjectileTargetComponent>();
            if (!tc || onlySearchIfNoTarget && tc.target) return;
            var tf = GetComponent<TeamFilter>();
            var s = new BullseyeSearch { searchOrigin = transform.position, searchDirection = transform.forward, maxDistanceFilter = lookRange, maxAngleFilter = lookCone, sortMode = BullseyeSearch.SortMode.Angle, teamMaskFilter = TeamMask.GetEnemyTeams(tf ? tf.teamIndex : TeamIndex.None) };
            s.RefreshCandidates();
            var c = GetComponent<ProjectileController>();
            if (c && c.owner) s.FilterOutGameObject(c.owner);
            var h = s.GetResults().FirstOrDefault();
            if (h) tc.target = h.transform; else if (allowTargetLoss) tc.target = null;
        }
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed = 90f;
        public bool yAxisOnly;
        void FixedUpdate()
        {
            var tc = GetComponent<ProjectileTargetComponent>();
            if (!tc || !tc.target) return;
            Vector3 d = tc.target.position - transform.position;
            if (yAxisOnly) d.y = 0f;
            if (d.sqrMagnitude < 1e-6f) return;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), rotationSpeed * Time.fixedDeltaTime);
        }
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager _instance;
        public static ProjectileManager instance
        {
            get { if (!_instance) { var go = new GameObject("ProjectileManager"); DontDestroyOnLoad(go); _instance = go.AddComponent<ProjectileManager>(); } return _instance; }
        }
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
            => FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit, damageColorIndex = damageColorIndex, target = target, speedOverride = speedOverride, damageTypeOverride = damageType });
        /// <summary>
        /// This stub always instantiates and spawns locally. The game's ProjectileManager fires
        /// directly only on the server and sends a request from a client.
        /// </summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            var go = Instantiate(info.projectilePrefab, info.position, info.rotation);
            var c = go.GetComponent<ProjectileController>();
            if (c) c.owner = info.owner;
            var tf = go.GetComponent<TeamFilter>();
            if (tf) tf.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var d = go.GetComponent<ProjectileDamage>();
            if (d)
            {
                d.damage = info.damage; d.force = info.force; d.crit = info.crit; d.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) d.damageType = info.damageTypeOverride.Value;
            }
            var s = go.GetComponent<ProjectileSimple>();
            if (s && info.speedOverride > 0f) s.desiredForwardSpeed = info.speedOverride;
            var t = go.GetComponent<ProjectileTargetComponent>();
            if (t && info.target) t.target = info.target.transform;
            NetworkServer.Spawn(go);
        }
    }
}
