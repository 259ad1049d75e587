/*
 * Skill definition whose readiness depends on a boost meter component on the skill's object and on
 * a chaos mode buff on the character body.
 */
using ShadowTheHedgehog.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using HedgehogUtils.Boost;
using JetBrains.Annotations;
using ShadowTheHedgehog.Components;

namespace ShadowTheHedgehog.Modules.ShadowSkillDefs {
    public class ChaosSpecialSkillDef : SkillDef {
        protected class InstanceData : BaseSkillInstanceData {
            public BoostLogic boostLogic;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot) => new InstanceData {
            boostLogic = skillSlot.GetComponent<BoostLogic>()
        };

        public override bool IsReady([NotNull] GenericSkill skillSlot) {
            // When the boost component is present, the skill is blocked if boost is unavailable or
            // the predicted meter is at or below zero; this check runs first, so the chaos buff
            // cannot bypass it.
            if (skillSlot.skillInstanceData is InstanceData instanceData && instanceData.boostLogic &&
                (!instanceData.boostLogic.boostAvailable || instanceData.boostLogic.predictedMeter <= 0f)) 
                return false;
            
            // With the chaos mode buff the base readiness check is skipped entirely.
            if (skillSlot.characterBody && skillSlot.characterBody.HasBuff(Buffs.chaosModeBuff)) return true;

            return base.IsReady(skillSlot);
        }
    }
}
