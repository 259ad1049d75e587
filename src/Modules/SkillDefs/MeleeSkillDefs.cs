using EntityStates;
using HedgehogUtils.Boost.SkillDefs;
using HedgehogUtils.Forms.SkillDefs;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using ShadowTheHedgehog.Components;

namespace ShadowTheHedgehog.Modules.SkillDefs
{
    // A melee skill that turns into its homing attack when the HomingTracker has a target to home in on.
    public interface IMeleeSkill
    {
        SerializableEntityStateType homingAttackState { get; set; }
    }

    public class MeleeSkillDef : SkillDef, IMeleeSkill
    {
        public SerializableEntityStateType homingAttackState { get; set; }

        public override EntityState InstantiateNextState([NotNull] GenericSkill skillSlot)
        {
            return HomingAttackState(skillSlot, homingAttackState) ?? base.InstantiateNextState(skillSlot);
        }

        // The homing attack aimed at the tracker's target, or null when it does not apply. With the
        // "Key Press Homing Attack" setting on, holding the button never starts it, only a fresh press.
        internal static EntityState HomingAttackState(GenericSkill skillSlot, SerializableEntityStateType homingAttackState)
        {
            HomingTracker tracker = skillSlot ? skillSlot.GetComponent<HomingTracker>() : null;
            if (!tracker || !tracker.CanHomingAttack()) return null;
            if (Config.KeyPressHomingAttack() != null && Config.KeyPressHomingAttack().Value)
            {
                InputBankTest inputBank = skillSlot.characterBody ? skillSlot.characterBody.inputBank : null;
                if (!inputBank || !inputBank.skill1.justPressed) return null;
            }
            EntityState state = BoostSkillDef.InstantiateState(skillSlot, homingAttackState);
            if (state is SkillStates.HomingAttack homingAttack) homingAttack.target = tracker.GetTrackingTarget();
            return state;
        }
    }

    public class RequiresFormMeleeSkillDef : RequiresFormSkillDef, IMeleeSkill
    {
        public SerializableEntityStateType homingAttackState { get; set; }

        public override EntityState InstantiateNextState([NotNull] GenericSkill skillSlot)
        {
            return MeleeSkillDef.HomingAttackState(skillSlot, homingAttackState) ?? base.InstantiateNextState(skillSlot);
        }
    }
}
