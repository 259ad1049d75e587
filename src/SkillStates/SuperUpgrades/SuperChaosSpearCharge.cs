/*
 * Chaos Spear charge that changes nothing except isSuper, which it sets to true.
 */
namespace ShadowTheHedgehog.SkillStates.SuperUpgrades
{
    public class SuperChaosSpearCharge : ChaosSpearCharge
    {
        protected override bool isSuper => true;
    }
}
