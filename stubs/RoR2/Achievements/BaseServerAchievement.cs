// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace RoR2.Achievements
{
    public class BaseServerAchievement
    {
        internal BaseAchievement owner;
        public AchievementDef achievementDef => owner?.achievementDef;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected CharacterBody GetCurrentBody() => owner?.localUser?.cachedBody;
        protected void Grant() => owner?.Grant();
    }
}
