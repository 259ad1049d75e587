// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }
        struct Override { public object source; public SkillDef def; public SkillOverridePriority priority; }

        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily { get => _skillFamily; set => _skillFamily = value; }
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        EntityStateMachine _stateMachine;
        public EntityStateMachine stateMachine
        {
            get { if (!_stateMachine && skillDef) _stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName); return _stateMachine; }
        }
        public int stock;
        public float rechargeStopwatch;
        public float cooldownScale = 1f, flatCooldownReduction;
        public int bonusStockFromBody;
        readonly List<Override> overrides = new List<Override>();

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => skillDef ? skillDef.GetMaxStock(this) + bonusStockFromBody : 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float finalRechargeInterval => Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public bool isCombatSkill => skillDef && skillDef.isCombatSkill;
        public bool beginSkillCooldownOnSkillEnd => skillDef && skillDef.beginSkillCooldownOnSkillEnd;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : "";
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;

        void Awake()
        {
            if (!baseSkill && skillFamily) SetBaseSkill(skillFamily.defaultSkillDef);
        }
        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            Refresh();
            stock = maxStock;
        }
        SkillDef Pick(object without)
        {
            SkillDef best = baseSkill; int bestP = -1;
            foreach (var o in overrides)
                if (o.source != without && (int)o.priority >= bestP) { best = o.def; bestP = (int)o.priority; }
            return best;
        }
        public SkillDef GetSkillDefWithout(object source) => Pick(source);
        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (var o in overrides) if (o.source == source && o.def == skillDef && o.priority == priority) return;
            overrides.Add(new Override { source = source, def = skillDef, priority = priority });
            Refresh();
        }
        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int i = overrides.FindIndex(o => o.source == source && o.def == skillDef && o.priority == priority);
            if (i < 0) return;
            overrides.RemoveAt(i);
            Refresh();
        }
        void Refresh()
        {
            var next = Pick(null);
            if (next == skillDef) return;
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = next;
            _stateMachine = null;
            skillInstanceData = null;
            if (!skillDef) return;
            skillInstanceData = skillDef.OnAssigned(this);
            if (skillDef.fullRestockOnAssign) stock = maxStock;
            stock = Mathf.Min(stock, maxStock);
        }
        void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime); }
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            if (!beginSkillCooldownOnSkillEnd || !stateMachine || stateMachine.state == null || stateMachine.state.GetType() != skillDef.activationState.stateType)
                rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval) RestockSteplike();
        }
        public void RestockSteplike()
        {
            if (stock >= maxStock) return;
            stock = Mathf.Min(maxStock, stock + (skillDef ? skillDef.GetRechargeStock(this) : 1));
            rechargeStopwatch = 0f;
        }
        public void DeductStock(int count) { stock = Mathf.Max(0, stock - count); }
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady() => global::On.RoR2.GenericSkill.Run_ExecuteIfReady(this, s => s.ExecuteIfReadyBody());
        bool ExecuteIfReadyBody()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }
        public void OnExecute() => skillDef.OnExecute(this);
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
    }
}
