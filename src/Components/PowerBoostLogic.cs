/*
 * Keeps a power-boost flag on top of the boost meter. UpdatePowerBoosting sets the flag from the
 * owner's combined health fraction, and a missing body or health component counts as false.
 */
using HedgehogUtils.Boost;
using RoR2;

namespace ShadowTheHedgehog.Components
{
    // Shadow's boost meter: above 90% health the boost is a power boost.
    public class PowerBoostLogic : BoostLogic
    {
        public const float powerBoostHealthFraction = 0.9f;

        public bool powerBoosting;

        public void UpdatePowerBoosting()
        {
            powerBoosting = ShouldPowerBoost(GetComponent<CharacterBody>());
        }

        public static bool ShouldPowerBoost(HealthComponent healthComponent)
        {
            // The comparison is strict: exactly 0.9 does not count, and 0.91 does.
            return healthComponent && healthComponent.combinedHealthFraction > powerBoostHealthFraction;
        }

        public static bool ShouldPowerBoost(CharacterBody body)
        {
            return body && ShouldPowerBoost(body.healthComponent);
        }
    }
}
