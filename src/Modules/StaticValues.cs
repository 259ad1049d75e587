/*
 * Holds the tuning numbers the character's skills share, plus the survivor description text,
 * grouped by feature: boost, homing range, Being Uninhibited, Chaos Blast, Chaos Mode, Chaos
 * Control and time stop, Chaos Spear, melee and Sonic Boom, refills, Power Boost and super
 * bonuses. Most entries are const, so their values are copied into calling code when it is
 * compiled and every user must be rebuilt after a change. The static readonly arrays and the
 * description string are read at run time instead. Each per-level array holds three entries.
 */
namespace ShadowTheHedgehog.Modules
{
    using System;
    using System.Linq;
    using R2API;
    using RoR2;

    static internal class StaticValues
    {
        // ---- Boost gauge tuning ----
        internal const float boostListedSpeedCoefficient = 0.35f;
        internal const float powerBoostListedSpeedCoefficient = 0.65f;

        /// <summary>
        /// The power boost flat value below, 2.975, is exactly double this 1.4875, while its
        /// scaling coefficient of 0.2305 is about 1.54 times this 0.15.
        /// </summary>
        internal const float boostSpeedFlatCoefficient = 1.4875f;
        internal const float boostSpeedCoefficient = 0.15f;

        internal const float powerBoostSpeedFlatCoefficient = 2.975f;
        internal const float powerBoostSpeedCoefficient = 0.2305f;

        /// <summary>
        /// Boost armor of 50 is half of ballArmor (100) further down.
        /// </summary>
        internal const float boostArmor = 50;

        // ---- Homing attack range scaling ----
        internal const float homingBaseRange = 8f;
        internal const float homingRangePerSpeed = 2f;

        // ---- Being Uninhibited ----
        internal const float uninhibitedRequiredChaosTime = 18f;
        internal const float uninhibitedDamageBonus = 0.5f;
        internal const float uninhibitedAttackSpeedBonus = 0.25f;
        internal const float uninhibitedMoveSpeedBonus = 0.25f;
        internal const float uninhibitedHomingRangeMultiplier = 1.5f;
        /// <summary>
        /// Drain starts at 2 and is capped at 60, and the warning threshold of 45 sits below that
        /// cap. The recovery rate of 2 per second further down equals this starting value.
        /// </summary>
        internal const float uninhibitedDrainStart = 2f;
        internal const float uninhibitedDrainRampPerSecond = 0.1f;
        internal const float uninhibitedDrainCap = 60f;
        internal const float uninhibitedWarningAt = 45f;

        /// <summary>
        /// Single regain amounts range from 0.5 per hit to 10 per boss kill, so an elite or boss
        /// kill on its own exceeds the regain cap of 3 per second.
        /// </summary>
        internal const float uninhibitedRegainPerHit = 0.5f;
        internal const float uninhibitedRegainPerKill = 2f;
        internal const float uninhibitedRegainPerEliteKill = 5f;
        internal const float uninhibitedRegainPerBossKill = 10f;
        internal const float uninhibitedRegainCapPerSecond = 3f;

        internal const float uninhibitedRecoveryPerSecond = 2f;

        internal const float uninhibitedKnockdownDuration = 5f;
        internal const float uninhibitedKnockdownGroundTime = 1.5f;

        // ---- Chaos Mode entry/exit timing ----
        internal const float chaosModeActivateStopTime = 0.4f;

        // ---- Chaos Blast ----
        internal const float chaosBlastChargeTime = 1.5f;
        internal const float chaosBlastChargeResistance = 0.8f;
        internal const float chaosBlastResistanceFadeTime = 0.6f;

        /// <summary>
        /// Taking the 0.4 grow fraction of the 2.5 second duration gives 1 second, during which the
        /// radius spans 4 to 32, an eightfold range.
        /// </summary>
        internal const float chaosBlastDuration = 2.5f;
        internal const float chaosBlastGrowFraction = 0.4f;
        internal const float chaosBlastStartRadius = 4f;
        internal const float chaosBlastMaxRadius = 32f;

        /// <summary>
        /// 2.5 divided by 0.25 gives 10 tick intervals per blast duration, and at 3 explosions per
        /// tick that makes 30 explosions.
        /// </summary>
        internal const float chaosBlastTickInterval = 0.25f;
        internal const float chaosBlastTickDamageCoefficient = 2f;
        internal const float chaosBlastProcCoefficient = 0.5f;
        internal const float chaosBlastMinPowerScale = 0.3f;
        internal const int chaosBlastExplosionsPerTick = 3;

        internal const float chaosBlastExplosionMinSize = 4f;
        internal const float chaosBlastExplosionMaxSize = 8f;
        /// <summary>
        /// Both camera distances are negative. The super value of -38 is 12 units larger in
        /// magnitude than the normal -26.
        /// </summary>
        internal const float chaosBlastCameraDistance = -26f;
        internal const float superChaosBlastCameraDistance = -38f;
        internal const float chaosBlastIndicatorScale = 1f;
        internal const float chaosBlastHoldTime = 0.8f;

        // ---- Chaos Mode (sustained mode) ----
        internal const float chaosModeCooldown = 20f;
        internal const float chaosModeBoostDrainPerSecond = 10f;
        internal const float chaosModeBoostPerHit = 0.5f;
        internal const float chaosModeBoostPerSecondCap = 3f;
        /// <summary>
        /// The stack limit is an int, 4. The two per-stack values that follow are kept apart from
        /// the flat chaosModeBoostPerHit and chaosModeBoostPerSecondCap above.
        /// </summary>
        internal const int chaosMarkMaxStacks = 4;
        internal const float chaosMarkDuration = 4f;
        internal const float chaosMarkBoostPerHitPerStack = 0.75f;
        internal const float chaosMarkCapPerSecondPerStack = 1f;

        // ---- Chaos Mode powered buffs (damage / armor / move speed) ----
        internal const float chaosModeDamageBonus = 0.15f;
        internal const float chaosModeArmorBonus = 10f;
        internal const float chaosModeMoveSpeedBonus = 0.15f;
        internal const float chaosModeAttackSpeedBonus = 0.15f;
        internal const float chaosModeHomingStopDistance = 2.5f;

        // ---- Other Chaos Control tuning ----
        internal const float chaosControlDistance = 25f;
        internal const float chaosControlDuration = 0.2f;
        internal const float chaosControlBoostCost = 0.5f;
        internal const float chaosControlBaseMeter = 100f;

        // ---- Super form variants ----
        internal const float superChaosControlDistanceMultiplier = 1.6f;
        internal const float timeStopDuration = 2f;
        internal const float timeStopSlowMultiplier = 10f;
        internal const float superTimeStopRadius = 40f;
        internal const float superTimeStopDuration = 5f;
        internal const float superSonicBoomDamageCoefficient = 3.2f;
        internal const float superSonicBoomDebuffArmorReduction = 10f;
        internal const float superChaosBlastSizeMultiplier = 2f;
        internal const float superChaosBlastDamageMultiplier = 2f;

        // ---- Chaos Spear tuning ----
        internal static readonly float chaosSpearChargeTimePerLevelValue = 0.9f;

        /// <summary>
        /// Each per-level array is indexed 0 to 2, and an index outside that range throws
        /// IndexOutOfRangeException. readonly fixes only the array reference, so code in this
        /// assembly can still overwrite the elements. Entries 0 and 2 here, 3 and 2.5, equal
        /// chaosSpearDamageCoefficient and chaosSpearLevel3DamageCoefficient.
        /// </summary>
        internal static readonly float[] chaosSpearDamagePerLevel = new float[]
        {
            3f, 2f, 2.5f
        };
        /// <summary>
        /// Spear count grows 1, 3, 5 while spread grows 0, 4, 7 degrees, so index 0 pairs a single
        /// spear with zero spread.
        /// </summary>
        internal static readonly int[] chaosSpearCount = new int[]
        {
            1, 3, 5
        };
        internal static readonly float[] chaosSpearSpreadDegrees = new float[]
        {
            0f, 4f, 7f
        };
        internal static readonly float[] chaosSpearProcCoefficient = new float[]
        {
            0.7f, 0.85f, 1f
        };
        internal static readonly float[] chaosSpearStunDuration = new float[]
        {
            1f, 1.25f, 1.5f
        };
        internal static readonly float[] chaosSpearDebuffDuration = new float[]
        {
            4.5f, 5f, 6f
        };

        // ---- Chaos Spear supply tuning ----
        internal const int chaosSpearMaxStock = 3;
        internal const float chaosSpearRechargeInterval = 5f;
        internal const float chaosSpearChargeTimePerLevel = 0.9f;
        internal const float chaosSpearMaxHoldAfterFullCharge = 1.5f;
        internal const float chaosSpearDamageCoefficient = 3f;
        internal const float chaosSpearLevel3DamageCoefficient = 2.5f;
        internal const float chaosSpearBaseSize = 0.4f;
        internal const float chaosSpearLevel3Size = 2f;
        /// <summary>
        /// At 150 units per second for a 0.9 second lifetime, a spear at constant speed covers 135
        /// units.
        /// </summary>
        internal const float chaosSpearSpeed = 150f;
        internal const float chaosSpearLifetime = 0.9f;
        internal const float chaosSpearDebuffArmorReduction = 5f;
        internal const float superChaosSpearCountMultiplier = 2f;
        internal const float superChaosSpearSizeMultiplier = 1.5f;
        internal const float superChaosSpearHomingRange = 60f;
        internal const float superChaosSpearHomingCone = 35f;
        internal const float superChaosSpearTurnSpeed = 540f;

        // ---- Standard (non-super) numbers ----
        internal const float homingAttackDamageCoefficient = 6f;
        internal const float meleeDamageCoefficient = 2f;
        internal const float finalMeleeDamageCoefficient = 6f;
        internal const float meleeBaseSpeed = 0.35f;
        internal const float finalMeleeBaseSpeed = 0.75f;
        internal const float ballArmor = 100f;
        internal const float meleeProcCoefficient = 1f;
        internal const float homingAttackProcCoefficient = 1f;

        internal const float sonicBoomCount = 2f;
        internal const float sonicBoomFireTime = 0.19f;
        internal const float sonicBoomDamageCoefficient = 1.6f;
        internal const float sonicBoomProcCoefficient = 0.5f;
        internal const float sonicBoomDebuffDuration = 5f;
        internal const float sonicBoomDebuffArmorReduction = 5f;

        // ---- Boost replenish tuning ----
        internal const float killBoostRefillFraction = 0.07f;

        internal const float bigEnemyBoostRefillMax = 0.25f;

        // ---- Power Boost ----
        internal const float scepterBoostDamageCoefficient = 9f;
        internal const float scepterBoostProcCoefficient = 1f;
        internal const float defaultPowerBoostSpeed = 24f;
        internal const float scepterBoostICD = 1f;

        // ---- Super transformation bonuses ----
        internal const float superMeleeExtraDamagePercent = 0.5f;
        internal const float superMeleeExtraProcCoefficient = 0f;
        /// <summary>
        /// The super boost flat speed of 4.25 is about 2.86 times boostSpeedFlatCoefficient
        /// (1.4875) and about 1.43 times the power boost flat value (2.975).
        /// </summary>
        internal const float superBoostListedSpeedCoefficient = 1f;
        internal const float superBoostSpeedFlatCoefficient = 4.25f;
        internal const float superBoostSpeedCoefficient = 0.33f;

        /// <summary>
        /// The static initializer builds this once by concatenation. Environment.NewLine follows
        /// the running platform, and each tip paragraph starts with the "&lt; ! &gt; " marker after
        /// the color tag opened in the first sentence. It is static but neither readonly nor const,
        /// so it can be reassigned at run time.
        /// </summary>
        internal static string descriptionText = @"Shadow is a fast melee fighter who specializes in movement and single target damage.<color=#CCD3E0>" +
            Environment.NewLine +
            Environment.NewLine + "< ! > " + "Homing attack lets you quickly close the distance between you and an enemy, letting you quickly rack up damage with melee attacks." +
            Environment.NewLine +
            Environment.NewLine + "< ! > " + "Shadow Boom is a fast projectile that lets you attack from a distance." +
            Environment.NewLine +
            Environment.NewLine + "< ! > " + "Boost lets you move significantly faster than normal. Use it to dodge attacks or traverse the map." +
            Environment.NewLine +
            Environment.NewLine + "< ! > " + "Grand Slam is a powerful single target attack that's perfect for taking down bosses." +
            Environment.NewLine +
            Environment.NewLine;
    }
}
