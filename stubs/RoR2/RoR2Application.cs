// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using RoR2.Achievements;
using RoR2.ContentManagement;

namespace RoR2
{
    public static class RoR2Application
    {
        public static event Action onLoad;
        static bool loadFinished;
        static readonly string[] vanillaBodies = { "CommandoBody", "LemurianBody", "BeetleBody", "SolusHeartBody", "SolusHeartBody_Offering", "FalseSonBossBody" };

        public static void LoadGame()
        {
            if (loadFinished) return;
            ContentManager.LoadAll();
            // Only these six vanilla bodies are put in the body catalog, where the game registers
            // every body of its own.
            foreach (var name in vanillaBodies) BodyCatalog.Register(LegacyResourcesAPI.Load<UnityEngine.GameObject>("Prefabs/CharacterBodies/" + name));
            foreach (var pack in ContentManager.allLoadedContentPacks)
            {
                foreach (var b in pack.bodyPrefabs) BodyCatalog.Register(b);
                foreach (var s in pack.survivorDefs) SurvivorCatalog.Register(s);
                foreach (var s in pack.skillDefs) SkillCatalog.Register(s);
                foreach (var f in pack.skillFamilies) SkillCatalog.Register(f);
                foreach (var b in pack.buffDefs) BuffCatalog.Register(b);
                foreach (var u in pack.unlockableDefs) UnlockableCatalog.Register(u);
                foreach (var p in pack.projectilePrefabs) ProjectileCatalog.Register(p);
                foreach (var e in pack.effectDefs) EffectCatalog.Register(e);
                foreach (var t in pack.entityStateTypes) EntityStateCatalog.Register(t);
            }
            AchievementManager.CollectAchievementDefs();
            loadFinished = true;
            onLoad?.Invoke();
        }
    }
}
