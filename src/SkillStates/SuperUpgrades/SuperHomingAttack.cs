/*
 * Homing attack tuned only by three overrides: a 400 push force, 0.1 end lag and always
 * teleporting.
 */
namespace ShadowTheHedgehog.SkillStates.SuperUpgrades
{
    public class SuperHomingAttack : HomingAttack
    {
        protected override float launchPushForce => 400f;
        protected override float baseHomingAttackEndLag => 0.1f;
        protected override bool alwaysTeleport => true;
    }
}
