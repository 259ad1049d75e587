/*
 * Mod code registers bodies, skills, buffs, effects and other content into the static lists here
 * during setup, and each list skips nulls and duplicates. ContentPacks.Initialize hooks the
 * provider into ContentManager. LoadStaticContentAsync then copies the lists into a fresh
 * ContentPack, and GenerateContentPackAsync copies that pack into the game's output. Anything
 * registered after LoadStaticContentAsync has copied the lists is not in the pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    // Collects the mod's content until ContentPacks hands it to the game.
    public static class Content
    {
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<Type> entityStates = new List<Type>();
        internal static List<BuffDef> buffDefs = new List<BuffDef>();
        internal static List<EffectDef> effectDefs = new List<EffectDef>();

        private static void Add<T>(List<T> list, T item)
        {
            // Duplicates are judged by the list's Equals check, so repeating a call leaves a
            // single entry.
            if (item != null && !list.Contains(item)) list.Add(item);
        }

        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => Add(bodyPrefabs, bodyPrefab);
        public static void AddProjectilePrefab(GameObject projectilePrefab) => Add(projectilePrefabs, projectilePrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => Add(survivorDefs, survivorDef);
        public static void AddUnlockableDef(UnlockableDef unlockableDef) => Add(unlockableDefs, unlockableDef);
        public static void AddSkillDef(SkillDef skillDef) => Add(skillDefs, skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => Add(skillFamilies, skillFamily);
        public static void AddEntityState(Type entityState) => Add(entityStates, entityState);
        public static void AddBuffDef(BuffDef buffDef) => Add(buffDefs, buffDef);

        public static void AddEffectDef(GameObject effectPrefab)
        {
            // Effects are deduplicated by prefab, because each call would otherwise wrap the same
            // object in a new EffectDef. A null or destroyed prefab is skipped.
            if (effectPrefab && !effectDefs.Exists(def => def.prefab == effectPrefab)) effectDefs.Add(new EffectDef(effectPrefab));
        }
    }

    // Hands everything Content collected to the game's content manager as one content pack.
    public class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();

        /// <summary>
        /// The mod's unique id names both the provider and the pack it builds.
        /// </summary>
        public string identifier => ShadowTheHedgehogPlugin.MODUID;

        public void Initialize()
        {
            // The handler gives this provider to the game each time the game collects providers.
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // A new pack is made each time, so a repeated load does not add arrays onto an earlier
            // pack.
            contentPack = new ContentPack { identifier = identifier };
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The game receives a copy of the pack built above, and the provider keeps its own
            // pack object.
            ContentPack.Copy(contentPack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}
