/*
 * Boost idle state for Shadow that turns on the model locator's floor normalization while it is
 * active and turns it back off before the base exit runs.
 */
using EntityStates;
using HedgehogUtils.Boost;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public class BoostIdle : HedgehogUtils.Boost.EntityStates.BoostIdle
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (modelLocator) {
                modelLocator.normalizeToFloor = true;
            }
        }

        public override void OnExit()
        {
            if (modelLocator) {
                modelLocator.normalizeToFloor = false;
            }

            base.OnExit();
        }
    }
}
