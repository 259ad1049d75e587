// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using RoR2.Achievements;

namespace RoR2
{
    public class UserProfile
    {
        public string name;
        public bool loggedIn;
        public int saveRequestCount;
        public readonly List<string> achievementsList = new List<string>();
        public readonly List<UnlockableDef> unlockablesList = new List<UnlockableDef>();

        public UserProfile(string name = "Player") { this.name = name; }

        public void OnLogin() => On.RoR2.UserProfile.RunOnLogin(this, p => p.loggedIn = true);

        public bool HasAchievement(string achievementName) => achievementsList.Contains(achievementName);

        public void AddAchievement(string achievementName, bool isExternal)
        {
            if (HasAchievement(achievementName)) return;
            achievementsList.Add(achievementName);
            var def = AchievementManager.GetAchievementDef(achievementName);
            var reward = def != null ? UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier) : null;
            if (reward) GrantUnlockable(reward);
            AchievementManager.OnAchievementAdded(this, achievementName);
        }

        public void RevokeAchievement(string achievementName) => achievementsList.Remove(achievementName);

        public bool HasUnlockable(UnlockableDef unlockableDef) => !unlockableDef || unlockablesList.Contains(unlockableDef);
        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef && !unlockablesList.Contains(unlockableDef)) unlockablesList.Add(unlockableDef); }
        public void RevokeUnlockable(UnlockableDef unlockableDef) => unlockablesList.Remove(unlockableDef);
        /// <summary>
        /// Only counts requests, where the game's profile is written to storage.
        /// </summary>
        public void RequestEventualSave() => saveRequestCount++;
    }
}
