// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Linq;
using RoR2.Achievements;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public class LocalUser
    {
        public UserProfile userProfile;
        public CharacterBody cachedBody;
        public HUD hud;
        internal GameObject achievementTracker;

        /// <summary>
        /// The game's LocalUser has no such method. Here it spawns a player body, falls back to
        /// skin 0 for a locked or out-of-range skin, and points the HUD at the body.
        /// </summary>
        public CharacterBody SpawnBody(string bodyName, Vector3 position, int skinIndex = 0, params string[] skillNames)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!prefab) return null;
            var ml = prefab.GetComponent<ModelLocator>();
            var skins = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (!skins || skinIndex < 0 || skinIndex >= skins.skins.Length || !userProfile.HasUnlockable(skins.skins[skinIndex].unlockableDef)) skinIndex = 0;
            var body = BodyCatalog.Spawn(bodyName, position, TeamIndex.Player, skinIndex);
            foreach (var skill in body.GetComponents<GenericSkill>())
            {
                var variants = skill.skillFamily ? skill.skillFamily.variants : null;
                if (variants == null) continue;
                foreach (var v in variants)
                    if (v.skillDef && skillNames.Any(n => n == v.skillDef.skillName || n == v.skillDef.name) && userProfile.HasUnlockable(v.unlockableDef))
                        skill.SetBaseSkill(v.skillDef);
            }
            cachedBody = body;
            if (!hud) hud = HUD.Create(this);
            hud.targetBodyObject = body.gameObject;
            AchievementManager.Poll(this);
            return body;
        }
    }
}
