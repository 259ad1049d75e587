/*
 * Defines a plain renderer-info data class and reserves the mod's custom damage types, which keep
 * their default values until Initialize runs.
 */
using R2API;

namespace ShadowTheHedgehog.Modules
{
    public class CustomRendererInfo
    {
        public string childName;
        public UnityEngine.Material material;
        public bool dontHotpoo;
        public bool ignoreOverlays;
    }

    public static class DamageTypes
    {
        public static DamageAPI.ModdedDamageType gunHaste;
        public static DamageAPI.ModdedDamageType gunShred;
        public static DamageAPI.ModdedDamageType chaosMarkFinisher;
        /// <summary>
        /// The array has three slots, and Initialize reserves each one; calling Initialize again
        /// reserves fresh types and replaces the earlier ones in every field.
        /// </summary>
        public static DamageAPI.ModdedDamageType[] chaosSpearLevel = new DamageAPI.ModdedDamageType[3];

        public static void Initialize()
        {
            gunHaste = DamageAPI.ReserveDamageType();
            gunShred = DamageAPI.ReserveDamageType();
            chaosMarkFinisher = DamageAPI.ReserveDamageType();
            for (int i = 0; i < chaosSpearLevel.Length; i++) chaosSpearLevel[i] = DamageAPI.ReserveDamageType();
        }
    }
}
