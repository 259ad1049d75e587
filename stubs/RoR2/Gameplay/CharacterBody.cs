// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterBody : NetworkBehaviour
    {
        [System.Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, ImmuneToExecutes = 16, SprintAnyDirection = 32, ResistantToAOE = 64, HasBackstabPassive = 128, ImmuneToVoidDeath = 256, OverheatImmune = 512, Void = 1024, ImmuneToLava = 2048 }
        public class TimedBuff { public BuffIndex buffIndex; public float timer, totalDuration; internal BuffDef def; }

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.clear;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public bool isChampion;
        public Transform aimOriginTransform;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f, baseJumpPower = 15f, levelJumpPower;
        public float baseDamage = 12f, levelDamage = 2.4f, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit = 1f, levelCrit;
        public float baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public float level = 1f;
        public BodyIndex bodyIndex = BodyIndex.None;
        public bool isBoss, isElite;
        public CharacterMaster master;

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        public float cursePenalty { get; private set; } = 1f;
        /// <summary>
        /// The crit multiplier is fixed at 2 in this stub, whereas in the game it is a stat that
        /// items can raise.
        /// </summary>
        public float critMultiplier => 2f;
        public float spreadBloomAngle { get; private set; }
        bool _sprinting, statsDirty = true;
        float aimTimer;
        public bool isSprinting { get => _sprinting; set { if (_sprinting != value) { _sprinting = value; statsDirty = true; } } }
        public bool shouldAim => aimTimer > 0f && !isSprinting;

        readonly Dictionary<BuffDef, int> buffCounts = new Dictionary<BuffDef, int>();
        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        T Get<T>() where T : Component => GetComponent<T>();
        public HealthComponent healthComponent => Get<HealthComponent>();
        public CharacterMotor characterMotor => Get<CharacterMotor>();
        public CharacterDirection characterDirection => Get<CharacterDirection>();
        public InputBankTest inputBank => Get<InputBankTest>();
        public SkillLocator skillLocator => Get<SkillLocator>();
        public ModelLocator modelLocator => Get<ModelLocator>();
        public TeamComponent teamComponent => Get<TeamComponent>();
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public float radius = 1f;
        public Transform coreTransform => transform;
        /// <summary>
        /// This stub takes the core position as the root lifted by radius, and coreTransform is the
        /// root itself, whereas the game reads corePosition from a separate core transform on the
        /// model.
        /// </summary>
        public Vector3 corePosition => transform.position + Vector3.up * radius;
        public Vector3 footPosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public Transform modelTransform { get { var m = modelLocator; return m ? m.modelTransform : null; } }
        public GameObject defaultCrosshairPrefab { get => _defaultCrosshairPrefab; set => _defaultCrosshairPrefab = value; }

        protected virtual void Awake() { RecalculateStats(); var hc = healthComponent; if (hc) hc.Init(this); }
        protected virtual void Start() { if (statsDirty) RecalculateStats(); }
        protected virtual void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (aimTimer > 0f) aimTimer -= dt;
            spreadBloomAngle = Mathf.Max(0f, spreadBloomAngle - dt * 4f);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (i >= timedBuffs.Count) continue;
                var tb = timedBuffs[i];
                tb.timer -= dt;
                if (tb.timer <= 0f) { timedBuffs.RemoveAt(i); RemoveBuff(tb.def); }
            }
            if (statsDirty) RecalculateStats();
        }

        public void RecalculateStats()
        {
            statsDirty = false;
            float lv = level - 1f;
            // Only the curse, move speed, damage, attack speed and armor values from the stat
            // hooks are read in this stub, while the real R2API hooks also offer health, shield,
            // regen, crit and jump bonuses that the game's stats would include.
            var a = R2API.RecalculateStatsAPI.Apply(this);
            cursePenalty = a.curseTotalMult <= 0f ? 1f : a.curseTotalMult;
            float oldMax = maxHealth;
            maxHealth = (baseMaxHealth + levelMaxHealth * lv) / cursePenalty;
            maxShield = baseMaxShield + levelMaxShield * lv;
            regen = baseRegen + levelRegen * lv;
            float speed = (baseMoveSpeed + levelMoveSpeed * lv) * (1f + a.moveSpeedMultAdd) / (1f + a.moveSpeedReductionMultAdd);
            if (isSprinting) speed *= sprintingSpeedMultiplier;
            moveSpeed = speed;
            acceleration = baseAcceleration * (baseMoveSpeed > 0f ? Mathf.Max(1f, moveSpeed / baseMoveSpeed) : 1f);
            jumpPower = baseJumpPower + levelJumpPower * lv;
            // Extra jumps granted by items are never added in this stub, whereas the game adds
            // them on top of baseJumpCount.
            maxJumpCount = baseJumpCount;
            damage = (baseDamage + levelDamage * lv) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1f + a.attackSpeedMultAdd) / (1f + a.attackSpeedReductionMultAdd);
            crit = baseCrit + levelCrit * lv;
            armor = baseArmor + levelArmor * lv + a.armorAdd;
            var hc = healthComponent;
            if (hc) hc.OnMaxHealthChanged(oldMax, maxHealth);
        }

        BuffDef Def(BuffIndex i) => BuffCatalog.GetBuffDef(i);
        public int GetBuffCount(BuffDef buffDef) => buffDef != null && buffCounts.TryGetValue(buffDef, out int c) ? c : 0;
        public int GetBuffCount(BuffIndex buffIndex) => GetBuffCount(Def(buffIndex));
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public void SetBuffCount(BuffDef buffDef, int newCount)
        {
            if (buffDef == null) return;
            if (!buffDef.canStack && newCount > 1) newCount = 1;
            newCount = Mathf.Max(0, newCount);
            if (GetBuffCount(buffDef) == newCount) return;
            if (newCount == 0) buffCounts.Remove(buffDef); else buffCounts[buffDef] = newCount;
            statsDirty = true;
        }
        public void SetBuffCount(BuffIndex buffType, int newCount) => SetBuffCount(Def(buffType), newCount);
        public void AddBuff(BuffDef buffDef) { if (buffDef == null) return; if (!buffDef.canStack && HasBuff(buffDef)) return; SetBuffCount(buffDef, GetBuffCount(buffDef) + 1); }
        public void AddBuff(BuffIndex buffType) => AddBuff(Def(buffType));
        public void RemoveBuff(BuffDef buffDef) { if (buffDef != null) SetBuffCount(buffDef, GetBuffCount(buffDef) - 1); }
        public void RemoveBuff(BuffIndex buffType) => RemoveBuff(Def(buffType));
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (buffDef == null) return;
            if (!buffDef.canStack)
                foreach (var t in timedBuffs)
                    if (t.def == buffDef) { t.timer = Mathf.Max(t.timer, duration); t.totalDuration = Mathf.Max(t.totalDuration, duration); return; }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, def = buffDef, timer = duration, totalDuration = duration });
            if (!buffDef.canStack && HasBuff(buffDef)) return;
            AddBuff(buffDef);
        }
        public void AddTimedBuff(BuffIndex buffType, float duration) => AddTimedBuff(Def(buffType), duration);
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (buffDef == null) return;
            if (GetBuffCount(buffDef) < maxStacks) { AddTimedBuff(buffDef, duration); return; }
            TimedBuff low = null;
            foreach (var t in timedBuffs) if (t.def == buffDef && (low == null || t.timer < low.timer)) low = t;
            if (low != null) { low.timer = duration; low.totalDuration = duration; }
        }
        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (buffDef == null) return;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].def == buffDef) { timedBuffs.RemoveAt(i); RemoveBuff(buffDef); }
        }
        public void ClearTimedBuffs(BuffIndex buffType) => ClearTimedBuffs(Def(buffType));
        internal IEnumerable<BuffDef> activeBuffs => new List<BuffDef>(buffCounts.Keys);

        public void SetAimTimer(float duration) { aimTimer = duration; }
        public void AddSpreadBloom(float value) { spreadBloomAngle = Mathf.Min(spreadBloomAngle + value, 5f); }
        public void OnJump() { }
        public bool IsInMainState() { var m = EntityStateMachine.FindByCustomName(gameObject, "Body"); return m && m.IsInMainState(); }
        public TeamIndex teamIndex => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }
}
