// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class HealthComponent : NetworkBehaviour
    {
        public CharacterBody body;
        public float health = -1f, shield, barrier;
        public bool godMode;
        public GameObject lastHitAttacker { get; private set; }
        bool died;
        public bool alive => health > 0f && !died;
        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        float regenAccumulator;

        internal void Init(CharacterBody b) { body = b; if (health < 0f) health = b.maxHealth; shield = b.maxShield; }
        void Awake() { if (!body) body = GetComponent<CharacterBody>(); }
        internal void OnMaxHealthChanged(float oldMax, float newMax)
        {
            if (health < 0f) { health = newMax; return; }
            if (!alive) return;
            if (newMax > oldMax && oldMax > 0f) health += newMax - oldMax;
            health = Mathf.Min(health, newMax);
        }
        void FixedUpdate()
        {
            if (!alive || !body) return;
            regenAccumulator += body.regen * Time.fixedDeltaTime;
            if (regenAccumulator > 0f && health < fullHealth) { health = Mathf.Min(fullHealth, health + regenAccumulator); }
            regenAccumulator = 0f;
        }
        /// <summary>
        /// The procChainMask and nonRegen arguments are ignored, and no healing multipliers from
        /// items or buffs are applied, unlike the game's Heal.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public void TakeDamage(DamageInfo damageInfo) => global::On.RoR2.HealthComponent.Run_TakeDamage(this, damageInfo, TakeDamageBody);

        static void TakeDamageBody(HealthComponent self, DamageInfo damageInfo) => self.TakeDamageProcess(damageInfo);

        /// <summary>
        /// Only crits, armor, barrier and shield, NonLethal and force are applied here; the game's
        /// TakeDamage also runs many item, buff and damage-type effects.
        /// </summary>
        void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive || godMode) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) damageInfo.rejected = true;
            if (damageInfo.rejected) return;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float dmg = damageInfo.damage;
            if (damageInfo.crit) dmg *= attackerBody ? attackerBody.critMultiplier : 2f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0 && body)
            {
                float armor = body.armor;
                dmg *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            if (dmg < 0f) dmg = 0f;
            float before = combinedHealth;
            float rest = dmg;
            float b = Mathf.Min(barrier, rest); barrier -= b; rest -= b;
            float s = Mathf.Min(shield, rest); shield -= s; rest -= s;
            health -= rest;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = 1f;
            lastHitAttacker = damageInfo.attacker;
            if (damageInfo.force != Vector3.zero && body && body.characterMotor) body.characterMotor.ApplyForce(damageInfo.force);
            var report = new DamageReport(damageInfo, this, dmg, before);
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0f && !died)
            {
                health = 0f;
                died = true;
                var db = GetComponent<CharacterDeathBehavior>();
                if (db) db.OnDeath();
                GlobalEventManager.instance.OnCharacterDeath(report);
            }
        }
    }
}
