/*
 * Form-restricted boost whose next state becomes a chaos control state when ShouldChaosControl,
 * called with true, allows it; that state is also created with true, else the base boost state
 * follows.
 */
using ShadowTheHedgehog.SkillStates;
using HedgehogUtils.Boost.SkillDefs;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;

namespace ShadowTheHedgehog.Modules.ShadowSkillDefs {
    public class ShadowSuperBoostSkillDef : RequiresFormBoostSkillDef {
        public override EntityStates.EntityState InstantiateNextState([NotNull] GenericSkill skillSlot) {
            if (ChaosControl.ShouldChaosControl(skillSlot, true))
                return ChaosControl.Create(skillSlot, true);
            return base.InstantiateNextState(skillSlot);
        }
    }
}
