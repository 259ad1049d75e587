/*
 * Air boost that continues a normal Chaos Control, with its start meter drain overridden to zero.
 */
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosControlAirBoost : NewBoost
    {
        protected override float boostStartMeterDrain
        {
            get
            {
                return 0f;
            }
        }
    }
}
