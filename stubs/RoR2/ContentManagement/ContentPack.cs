// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) { if (assets != null) items.AddRange(assets); }
        public int Length => items.Count;
        public T this[int i] => items[i];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        internal void CopyTo(NamedAssetCollection<T> to) => to.items.AddRange(items);
    }

    /// <summary>
    /// Carries only these nine collections, while the game's content pack also holds items,
    /// equipment, masters, scenes and more.
    /// </summary>
    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<RoR2.Skills.SkillDef> skillDefs = new NamedAssetCollection<RoR2.Skills.SkillDef>();
        public NamedAssetCollection<RoR2.Skills.SkillFamily> skillFamilies = new NamedAssetCollection<RoR2.Skills.SkillFamily>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            from.bodyPrefabs.CopyTo(to.bodyPrefabs); from.projectilePrefabs.CopyTo(to.projectilePrefabs); from.survivorDefs.CopyTo(to.survivorDefs);
            from.unlockableDefs.CopyTo(to.unlockableDefs); from.skillDefs.CopyTo(to.skillDefs);
            from.skillFamilies.CopyTo(to.skillFamilies); from.buffDefs.CopyTo(to.buffDefs);
            from.effectDefs.CopyTo(to.effectDefs); from.entityStateTypes.CopyTo(to.entityStateTypes);
        }
    }
}
