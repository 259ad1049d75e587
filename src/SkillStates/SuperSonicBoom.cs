using UnityEngine;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Same timing as SonicBoom, firing the larger cross-slash wave for 320%.
    /// </summary>
    public class SuperSonicBoom : SonicBoom
    {
        protected override GameObject projectilePrefab => Projectiles.superSonicBoomPrefab;
        protected override float damageCoefficient => StaticValues.superSonicBoomDamageCoefficient;
    }
}
