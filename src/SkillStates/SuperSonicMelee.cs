using HedgehogUtils.Launch;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// The combo in super form: launches mediumweight enemies, and every hit also throws a fist
    /// (punches) or shoe (kicks) projectile for half the hit's damage.
    /// </summary>
    public class SuperSonicMelee : SonicMelee
    {
        protected override LaunchWeight launchWeight => LaunchWeight.Mediumweight;

        protected override void OnAttackStart()
        {
            base.OnAttackStart();
            if (!isAuthority) return;

            GameObject prefab = isPunch ? Projectiles.superMeleePunchProjectilePrefab : Projectiles.superMeleeKickProjectilePrefab;
            if (!prefab) return;

            Ray aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(prefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject,
                attack.damage * StaticValues.superMeleeExtraDamagePercent, 0f, attack.isCrit);
        }
    }
}
