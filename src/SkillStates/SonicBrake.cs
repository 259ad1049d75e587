namespace ShadowTheHedgehog.SkillStates
{
    /// <summary>
    /// The brake after a boost, aligned to the floor like BoostIdle; the flag is cleared on exit.
    /// </summary>
    public class SonicBrake : HedgehogUtils.Boost.EntityStates.Brake
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (modelLocator) modelLocator.normalizeToFloor = true;
        }

        public override void OnExit()
        {
            if (modelLocator) modelLocator.normalizeToFloor = false;
            base.OnExit();
        }
    }
}
