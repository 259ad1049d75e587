/*
 * Base for mastery achievements, where a subclass names the body and the minimum difficulty
 * scaling. The game-over handler is attached only while the body requirement holds and is detached
 * when that requirement breaks, so only runs that end as that body are checked. A missing run,
 * report or ending gives no grant.
 */
using RoR2;
using RoR2.Achievements;

namespace ShadowTheHedgehog.Modules.Achievements
{
    // Granted when a run ends in a win or an obliteration as RequiredCharacterBody at a difficulty of at least RequiredDifficultyCoefficient.
    public abstract class BaseMasteryUnlockable : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            GameEndingDef ending = runReport != null ? runReport.gameEnding : null;
            if (run == null || ending == null || !(ending.isWin || ending.cachedName == "ObliterationEnding")) return;
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            // The check is inclusive: a required coefficient of 3 passes on a difficulty whose
            // scalingValue is exactly 3.
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient) Grant();
        }
    }
}
