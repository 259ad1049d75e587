/*
 * Hands every entity state type used by the character's skills, boosts, super upgrades and death
 * to Content.AddEntityState, one call per type with no branching, so the registered set is fixed
 * by this list alone.
 */
namespace ShadowTheHedgehog.Modules
{
    using EntityStates;
    using ShadowTheHedgehog.SkillStates;
    using ShadowTheHedgehog.SkillStates.SuperUpgrades;

    public static class States
    {
        /// <summary>
        /// Only types listed here reach the content registry through this method, so a new state
        /// class needs its own AddEntityState line. Death and ShadowDeath are both listed and are
        /// registered separately.
        /// </summary>
        internal static void RegisterStates()
        {
            Content.AddEntityState(typeof(SonicEntityState));
            Content.AddEntityState(typeof(Death));
            Content.AddEntityState(typeof(ShadowDeath));
            Content.AddEntityState(typeof(SuperChaosSpecialInput));
            Content.AddEntityState(typeof(SuperChaosControlTimeStop));
            Content.AddEntityState(typeof(SonicMelee));
            Content.AddEntityState(typeof(HomingAttack));
            Content.AddEntityState(typeof(SuperSonicMelee));
            Content.AddEntityState(typeof(SuperHomingAttack));
            Content.AddEntityState(typeof(SonicBoom));
            Content.AddEntityState(typeof(SuperSonicBoom));
            Content.AddEntityState(typeof(ChaosSpearCharge));
            Content.AddEntityState(typeof(ChaosControl));
            Content.AddEntityState(typeof(ChaosSpecialInput));
            Content.AddEntityState(typeof(ChaosModeActivate));
            Content.AddEntityState(typeof(ChaosBlast));
            Content.AddEntityState(typeof(ChaosControlAirBoost));
            Content.AddEntityState(typeof(ChaosControlSuperAirBoost));
            Content.AddEntityState(typeof(ChaosSpearFire));
            Content.AddEntityState(typeof(SuperChaosSpearCharge));
            Content.AddEntityState(typeof(NewBoost));
            Content.AddEntityState(typeof(BoostIdle));
            Content.AddEntityState(typeof(SonicBrake));
            Content.AddEntityState(typeof(NewScepterBoost));
            Content.AddEntityState(typeof(NewSuperBoost));
            Content.AddEntityState(typeof(NewScepterSuperBoost));
        }
    }
}
