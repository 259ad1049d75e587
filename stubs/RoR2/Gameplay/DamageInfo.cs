// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    [System.Flags]
    public enum DamageType : uint { Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, Stun1s = 16, BypassOneShotProtection = 32, Freeze2s = 64, IgniteOnHit = 128, BypassBlock = 256, Silent = 512, AOE = 1024 }
    [System.Flags]
    public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, DOT = 32, Hazard = 64 }
    public enum DamageColorIndex : byte { Default, Poison, Hemorrhage, Bleed, Item, Fragile, Heal, CritHeal, WeakPoint, DeathMark, SuperBleed, Void, Sniper, Count }

    [System.Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public ulong r2apiModdedMask;
        public DamageTypeCombo(DamageType damageType, DamageSource damageSource) { this.damageType = damageType; this.damageSource = damageSource; r2apiModdedMask = 0; }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageSource b) { a.damageSource |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) { a.damageType |= b.damageType; a.damageSource |= b.damageSource; a.r2apiModdedMask |= b.r2apiModdedMask; return a; }
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b) { a.damageType &= b; return a; }
        public static bool operator ==(DamageTypeCombo a, DamageType b) => a.damageType == b;
        public static bool operator !=(DamageTypeCombo a, DamageType b) => a.damageType != b;
        public override bool Equals(object o) => o is DamageTypeCombo c && c.damageType == damageType && c.damageSource == damageSource && c.r2apiModdedMask == r2apiModdedMask;
        public override int GetHashCode() => (int)damageType ^ ((int)damageSource << 16);
    }

    [System.Serializable]
    public struct ProcChainMask { public uint mask; }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce = true;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public BodyIndex victimBodyIndex = BodyIndex.None, attackerBodyIndex = BodyIndex.None;
        public TeamIndex victimTeamIndex = TeamIndex.None, attackerTeamIndex = TeamIndex.None;
        public GameObject attacker;
        public CharacterMaster victimMaster, attackerMaster;
        public float damageDealt, combinedHealthBeforeDamage;
        public DotController.DotIndex dotType = DotController.DotIndex.None;
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo; this.victim = victim; this.damageDealt = damageDealt; this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attacker = damageInfo.attacker;
            victimBody = victim ? victim.body : null;
            if (victimBody) { victimBodyIndex = victimBody.bodyIndex; victimTeamIndex = victimBody.teamIndex; victimMaster = victimBody.master; }
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (attackerBody) { attackerBodyIndex = attackerBody.bodyIndex; attackerTeamIndex = attackerBody.teamIndex; attackerMaster = attackerBody.master; }
        }
    }

    /// <summary>
    /// This stub holds only the index enum and applies no damage over time, unlike the game's
    /// controller, which ticks bleed, burn and the other effects on its victims.
    /// </summary>
    public class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn, Poison, Blight, SuperBleed, Count }
    }
}
