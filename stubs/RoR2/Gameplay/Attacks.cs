// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public bool isCrit;
        public HitBoxGroup hitBoxGroup;
        public Vector3 forceVector;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null) return false;
            var attackerHc = attacker ? attacker.GetComponent<HealthComponent>() : null;
            bool hitAny = false;
            foreach (var h in HurtBox.Targets())
            {
                var hc = h.healthComponent;
                if (ignoredHealthComponentList.Contains(hc) || hc == attackerHc) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(hc, teamIndex)) continue;
                // Targets count as hit when their center, widened by their radius, lies inside an
                // enabled hit box; the game finds them with physics overlap boxes instead.
                if (!hitBoxGroup.hitBoxes.Any(b => b && b.isActiveAndEnabled && b.Contains(h.transform.position, h.radius))) continue;
                ignoredHealthComponentList.Add(hc);
                hitAny = true;
                hitResults?.Add(h);
                Vector3 pos = h.transform.position;
                Vector3 away = attacker ? (pos - attacker.transform.position) : Vector3.zero;
                away.y = 0f;
                var di = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient,
                    position = pos, force = forceVector + away.normalized * pushAwayForce, damageType = damageType,
                    damageColorIndex = damageColorIndex, procChainMask = procChainMask
                };
                if (hitEffectPrefab) EffectManager.SimpleEffect(hitEffectPrefab, pos, Quaternion.identity, true);
                hc.TakeDamage(di);
                GlobalEventManager.instance.OnHitEnemy(di, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(di, hc.gameObject);
            }
            return hitAny;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct HitPoint { public HurtBox hurtBox; public Vector3 hitPosition, hitNormal; public float distanceSqr; }
        public struct Result { public int hitCount; public HitPoint[] hitPoints; }
        public GameObject attacker, inflictor, impactEffect;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position, bonusForce;
        public float radius = 1f, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit, canRejectForce = true;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        float Falloff(float d)
        {
            float t = radius > 0f ? Mathf.Clamp01(d / radius) : 0f;
            switch (falloffModel)
            {
                case FalloffModel.None: return 1f;
                // Full damage reaches a quarter of the radius, then halves; the game keeps full
                // damage out to half the radius and gives a quarter beyond it.
                case FalloffModel.SweetSpot: return t <= 0.25f ? 1f : 0.5f;
                case FalloffModel.Linear: return 1f - t;
                default: return 1f - t * t;
            }
        }
        public Result Fire()
        {
            var attackerHc = attacker ? attacker.GetComponent<HealthComponent>() : null;
            var hits = new List<HitPoint>();
            var seen = new HashSet<HealthComponent>();
            foreach (var h in HurtBox.Targets().OrderBy(x => (x.transform.position - position).sqrMagnitude))
            {
                var hc = h.healthComponent;
                if (seen.Contains(hc)) continue;
                Vector3 p = h.transform.position;
                float d = Mathf.Max(0f, Vector3.Distance(p, position) - h.radius);
                if (d > radius) continue;
                bool self = hc == attackerHc;
                if (self ? attackerFiltering == AttackerFiltering.NeverHitSelf || attackerFiltering == AttackerFiltering.Default : attackerFiltering != AttackerFiltering.AlwaysHit && !FriendlyFireManager.ShouldDirectHitProceed(hc, teamIndex)) continue;
                seen.Add(hc);
                hits.Add(new HitPoint { hurtBox = h, hitPosition = p, hitNormal = (p - position).normalized, distanceSqr = d * d });
            }
            foreach (var hp in hits)
            {
                float f = Falloff(Mathf.Sqrt(hp.distanceSqr));
                var hc = hp.hurtBox.healthComponent;
                var di = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit, procCoefficient = procCoefficient,
                    position = hp.hitPosition, force = (hp.hitNormal * baseForce + bonusForce) * f, damageType = damageType,
                    damageColorIndex = damageColorIndex, procChainMask = procChainMask, canRejectForce = canRejectForce
                };
                if (impactEffect) EffectManager.SimpleEffect(impactEffect, hp.hitPosition, Quaternion.identity, true);
                hc.TakeDamage(di);
                GlobalEventManager.instance.OnHitEnemy(di, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(di, hc.gameObject);
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public class BulletHit
        {
            public Vector3 direction, point, surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public HurtBox.DamageModifier damageModifier;
            public bool isSniperHit;
        }
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public static readonly HitCallback defaultHitCallback = DefaultHitCallbackImplementation;
        public HitCallback hitCallback = defaultHitCallback;
        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, procCoefficient = 1f, force, maxDistance = 200f, radius, spreadPitchScale = 1f, spreadYawScale = 1f;
        public uint bulletCount = 1;
        public bool isCrit, smartCollision, sniper;
        public string muzzleName = "";
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask stopperMask = LayerIndex.CommonMasks.bullet, hitMask = LayerIndex.CommonMasks.bullet;
        public QueryTriggerInteraction queryTriggerInteraction;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;

        static bool DefaultHitCallbackImplementation(BulletAttack b, ref BulletHit hit)
        {
            var hc = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (!hc) return false;
            float f = 1f, d = hit.distance;
            if (b.falloffModel == FalloffModel.DefaultBullet) f = 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, d)) * 0.5f;
            else if (b.falloffModel == FalloffModel.Buckshot) f = 0.25f + Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, d)) * 0.75f;
            var di = new DamageInfo
            {
                attacker = b.owner, inflictor = b.weapon, damage = b.damage * f * (hit.isSniperHit ? 1.5f : 1f), crit = b.isCrit || hit.isSniperHit,
                procCoefficient = b.procCoefficient, position = hit.point, force = hit.direction * b.force * f, damageType = b.damageType,
                damageColorIndex = hit.isSniperHit ? DamageColorIndex.Sniper : b.damageColorIndex, procChainMask = b.procChainMask
            };
            if (b.hitEffectPrefab) EffectManager.SimpleEffect(b.hitEffectPrefab, hit.point, Util.QuaternionSafeLookRotation(-hit.direction), true);
            hc.TakeDamage(di);
            GlobalEventManager.instance.OnHitEnemy(di, hc.gameObject);
            GlobalEventManager.instance.OnHitAll(di, hc.gameObject);
            return (b.stopperMask.value & LayerIndex.entityPrecise.mask.value) == 0;
        }
        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++)
            {
                Vector3 dir = aimVector.normalized;
                // spreadPitchScale and spreadYawScale are ignored here, so spread forms an even
                // cone; the game scales the yaw and pitch of the spread by them.
                float spread = Random.Range(minSpread, maxSpread);
                if (spread > 0f)
                {
                    Quaternion look = Util.QuaternionSafeLookRotation(dir);
                    float roll = Random.Range(0f, 360f);
                    dir = look * (Quaternion.AngleAxis(roll, Vector3.forward) * Quaternion.AngleAxis(spread, Vector3.up) * Vector3.forward);
                }
                FireSingle(dir);
            }
        }
        void FireSingle(Vector3 dir)
        {
            float range = maxDistance;
            // Range ends where the ray meets the plane y = 0, so an origin 10 up aimed 45° down
            // stops after about 14.1; the game casts rays against world geometry in hitMask and
            // stopperMask.
            if (dir.y < 0f && origin.y >= 0f) range = Mathf.Min(range, origin.y / -dir.y);
            var ownerHc = owner ? owner.GetComponent<HealthComponent>() : null;
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            var cands = new List<BulletHit>();
            var seen = new HashSet<HealthComponent>();
            foreach (var h in HurtBox.Targets())
            {
                if (h.healthComponent == ownerHc) continue;
                Vector3 p = h.transform.position - origin;
                float along = Vector3.Dot(p, dir);
                if (along < 0f || along > range) continue;
                if ((p - dir * along).magnitude > radius + h.radius) continue;
                cands.Add(new BulletHit { direction = dir, point = origin + dir * along, surfaceNormal = -dir, distance = along, hitHurtBox = h, entityObject = h.healthComponent.gameObject, damageModifier = h.damageModifier, isSniperHit = sniper && h.isSniperTarget });
            }
            Vector3 end = origin + dir * range;
            foreach (var hit in cands.OrderBy(c => c.distance))
            {
                if (!seen.Add(hit.hitHurtBox.healthComponent)) continue;
                if (team != TeamIndex.None && hit.hitHurtBox.teamIndex == team) continue;
                var h = hit;
                if (hitCallback == null || !hitCallback(this, ref h)) { end = hit.point; break; }
            }
            // Tracers start at origin and muzzleName goes unused here; the game anchors the tracer
            // to the named muzzle on the owner's model.
            if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = end, start = origin }, true);
        }
    }
}
