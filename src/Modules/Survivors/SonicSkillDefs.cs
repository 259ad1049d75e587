/*
 * Holds static references to four skill definitions, set together by Initialize so other code can
 * reach them; they stay null until it runs, and a later call overwrites all four.
 */
using RoR2.Skills;
using HedgehogUtils.Boost.SkillDefs;

namespace ShadowTheHedgehog.Modules.Survivors
{
    using SkillDefs;

    public class SonicSkillDefs
    {
        public static MeleeSkillDef primarySkillDef;
        public static SkillDef sonicBoomSkillDef;
        public static BoostSkillDef boostSkillDef;
        public static SkillDef grandSlamSkillDef;

        public static void Initialize(MeleeSkillDef primary, SkillDef sonicBoom, BoostSkillDef boost, SkillDef grandSlam)
        {
            primarySkillDef = primary;
            sonicBoomSkillDef = sonicBoom;
            boostSkillDef = boost;
            grandSlamSkillDef = grandSlam;
        }
    }
}
