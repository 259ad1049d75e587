/*
 * Swaps the boost skill's next state for a chaos control state, created with false, when
 * ChaosControl.ShouldChaosControl allows it; otherwise the normal boost state follows.
 */
using ShadowTheHedgehog.SkillStates;
using HedgehogUtils.Boost.SkillDefs;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;

namespace ShadowTheHedgehog.Modules.ShadowSkillDefs {
    public class ShadowBoostSkillDef : BoostSkillDef {
        public override EntityStates.EntityState InstantiateNextState([NotNull] GenericSkill skillSlot) {
            if (ChaosControl.ShouldChaosControl(skillSlot))
                return ChaosControl.Create(skillSlot, false);
            return base.InstantiateNextState(skillSlot);
        }
    }
}
