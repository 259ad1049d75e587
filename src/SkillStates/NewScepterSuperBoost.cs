using ShadowTheHedgehog.SkillStates.SuperUpgrades;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// Super Thunderous Boost: the super boost with the scepter ram.
    /// </summary>
    public class NewScepterSuperBoost : NewSuperBoost
    {
        private readonly ThunderousBoostAttack ram = new ThunderousBoostAttack();

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ram.FixedUpdate(this);
        }
    }
}
