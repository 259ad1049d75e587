// Stand-in for R2API: written from this mod's calls, not the library itself.
using System;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType { }
        static int reserved;

        public static ModdedDamageType ReserveDamageType()
        {
            // This stops at 64 types because the mask here is a single ulong, while R2API's own
            // modded mask grows with the number of reserved types.
            if (reserved >= 64) throw new InvalidOperationException("DamageAPI stand-in: at most 64 modded damage types");
            return (ModdedDamageType)reserved++;
        }

        static ulong Bit(ModdedDamageType t) => 1UL << (int)t;
        public static void AddModdedDamageType(ref DamageTypeCombo damageType, ModdedDamageType t) => damageType.r2apiModdedMask |= Bit(t);
        public static bool HasModdedDamageType(ref DamageTypeCombo damageType, ModdedDamageType t) => (damageType.r2apiModdedMask & Bit(t)) != 0;

        public class ModdedDamageTypeHolderComponent : MonoBehaviour
        {
            public ulong mask;
            public void Add(ModdedDamageType t) => mask |= Bit(t);
            void Awake() => CopyToProjectile();
            void Start() => CopyToProjectile();
            void CopyToProjectile()
            {
                ProjectileDamage pd = GetComponent<ProjectileDamage>();
                if (pd) pd.damageType.r2apiModdedMask |= mask;
            }
        }
    }
}
