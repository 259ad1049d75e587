// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace RoR2BepInExPack
{
    public static class GameAssetPaths
    {
        public static class RoR2_Base_Common_VFX
        {
            public const string OmniExplosionVFX_prefab = "RoR2/Base/Common/VFX/OmniExplosionVFX.prefab";
        }
    }

    public static class GameAssetPathsBetter
    {
        public static class RoR2_DLC1_VoidSurvivor
        {
            public const string texRampVoidSurvivorCorrupted3_png = "RoR2/DLC1/VoidSurvivor/texRampVoidSurvivorCorrupted3.png";
        }
    }
}
