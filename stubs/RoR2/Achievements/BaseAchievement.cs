// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile;
        public AchievementDef achievementDef;
        BodyIndex requiredBodyIndex = BodyIndex.None;
        internal bool meetsBodyRequirement;
        BaseServerAchievement serverAchievement;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnInstall() { requiredBodyIndex = LookUpRequiredBodyIndex(); UpdateBodyRequirement(); }
        public virtual void OnUninstall()
        {
            if (meetsBodyRequirement) { meetsBodyRequirement = false; OnBodyRequirementBroken(); }
            SetServerTracked(false);
        }
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        internal void UpdateBodyRequirement()
        {
            if (requiredBodyIndex == BodyIndex.None) return;
            var b = localUser?.cachedBody;
            bool met = b && b.bodyIndex == requiredBodyIndex;
            if (met == meetsBodyRequirement) return;
            meetsBodyRequirement = met;
            if (met) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack)
            {
                if (serverAchievement != null || achievementDef?.serverTrackerType == null) return;
                serverAchievement = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType, true);
                serverAchievement.owner = this;
                serverAchievement.OnInstall();
            }
            else if (serverAchievement != null)
            {
                var s = serverAchievement;
                serverAchievement = null;
                s.OnUninstall();
            }
        }

        public void Grant()
        {
            if (userProfile != null && achievementDef != null) userProfile.AddAchievement(achievementDef.identifier, false);
        }
    }
}
