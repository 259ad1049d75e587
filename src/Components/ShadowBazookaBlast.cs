/*
 * Widens a projectile's explosion by how many distinct enemies stand within the base radius when
 * it detonates. Start hooks ModifyBlast into the explosion's OnModifyBlastAttack, and OnDestroy
 * unhooks it. ModifyBlast sets the blast's radius and falloff, then spawns the explosion effect
 * scaled to that radius.
 */
using RoR2;
using RoR2.Projectile;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.Components {
    // The blast radius grows with the number of enemies caught around the explosion.

    public class ShadowBazookaBlast : MonoBehaviour {

        public float baseRadius = 8f;
        public float radiusPerEnemy = 1.5f;
        public int maxEnemies = 5;
        public bool alwaysShowEffect;
        public BlastAttack.FalloffModel falloff = (BlastAttack.FalloffModel)3;

        private ProjectileExplosion explosion;

        private void Start() {
            explosion = GetComponent<ProjectileExplosion>();
            if (explosion)
                explosion.OnModifyBlastAttack += ModifyBlast;
        }

        private void OnDestroy() {
            if (explosion)
                explosion.OnModifyBlastAttack -= ModifyBlast;
        }

        private void ModifyBlast(BlastAttack blast) {
            // Count how many enemies are within the base radius.
            SphereSearch search = new SphereSearch {
                origin = blast.position,
                radius = baseRadius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Collide
            };
            search.RefreshCandidates();
            search.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(blast.teamIndex));
            // Counts each enemy once, however many hurtboxes it has.
            search.FilterCandidatesByDistinctHurtBoxEntities();

            // The count is clamped to 1..maxEnemies, so 0 enemies gives 8 and 3 gives 8 + 1.5 × 2
            // = 11. Anything past 5 caps at 14, and a maxEnemies below 1 acts as 1.
            int hits = Mathf.Clamp(search.GetHurtBoxes().Length, 1, Mathf.Max(1, maxEnemies));
            float radius = baseRadius + radiusPerEnemy * (hits - 1);

            blast.radius = radius;
            blast.falloffModel = falloff;

            // With a positive radiusPerEnemy, the effect shows only once two or more enemies
            // widened the blast, unless alwaysShowEffect is set.
            if (alwaysShowEffect || radius > baseRadius + 0.01f) {
                if (Guns.explosionEffect)
                    EffectManager.SpawnEffect(Guns.explosionEffect,
                        new EffectData { origin = blast.position, scale = radius }, true);
            }
        }
    }
}
