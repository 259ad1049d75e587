using ShadowTheHedgehog.SkillStates.SuperUpgrades;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// The base super boost consumes utility stock on enter. Here the stock is recorded first and
    /// restored afterwards, so continuing a blink costs nothing.
    /// </summary>
    public class ChaosControlSuperAirBoost : NewSuperBoost
    {
        public override void OnEnter()
        {
            // we dont consume stock here when exiting chaos control, so keep track of
            // the stock before 'base.OnEnter()' then restore after 'base.OnEnter()'
            int stock = (skillLocator && skillLocator.utility) ? skillLocator.utility.stock : 0;
            base.OnEnter();

            // The stock is only ever raised back to its earlier value; it is never increased
            // beyond it.
            if (skillLocator && skillLocator.utility && skillLocator.utility.stock < stock)
            {
                skillLocator.utility.stock = stock;
            }
        }
    }
}
