// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using EntityStates;
using HedgehogUtils.Forms;
using HedgehogUtils.Forms.SkillDefs;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HedgehogUtils.Boost.SkillDefs
{
    public interface IBoostSkill
    {
        SerializableEntityStateType boostIdleState { get; set; }
        SerializableEntityStateType brakeState { get; set; }
        Color boostHUDColor { get; set; }
    }

    public class BoostSkillDef : SkillDef, IBoostSkill
    {
        public SerializableEntityStateType boostIdleState { get; set; }
        public SerializableEntityStateType brakeState { get; set; }
        public Color boostHUDColor { get; set; } = Color.white;

        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && MeterReady(skillSlot);

        public static bool MeterReady(GenericSkill skillSlot)
        {
            var logic = skillSlot ? skillSlot.GetComponent<BoostLogic>() : null;
            return !logic || (logic.boostAvailable && logic.predictedMeter > 0f);
        }

        // Creates the state.
        public static EntityState InstantiateState(GenericSkill skillSlot, SerializableEntityStateType stateType)
        {
            var type = stateType.stateType;
            if (type == null) return null;
            var state = (EntityState)System.Activator.CreateInstance(type);
            return state;
        }
    }

    public class RequiresFormBoostSkillDef : BoostSkillDef
    {
        public FormDef requiredForm;
        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && RequiresFormSkillDef.InForm(skillSlot, requiredForm);
    }
}
