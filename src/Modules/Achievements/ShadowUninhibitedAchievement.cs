/*
 * Grants an achievement when ChaosModeController reports a chaos streak for the local player's
 * Shadow body. Server tracking is enabled only while that body requirement is met. The tracker
 * subscribes to the static streak event on install and unsubscribes on uninstall.
 */
using RoR2;
using RoR2.Achievements;

namespace ShadowTheHedgehog.Modules.Achievements {
    [RegisterAchievement("GALDERIOSHADOWUNINHIBITEDUNLOCKABLE", "ShadowSkills.Uninhibited", null, 3, typeof(ServerTracker))]
    public class ShadowUninhibitedAchievement : BaseAchievement {
        public const float secondsRequired = 20f;

        public override BodyIndex LookUpRequiredBodyIndex() {
            return BodyCatalog.FindBodyIndex("ShadowTheHedgehog");
        }

        public override void OnBodyRequirementMet() {
            base.OnBodyRequirementMet();
            base.SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken() {
            base.SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerTracker : BaseServerAchievement {
            public override void OnInstall() {
                base.OnInstall();
                ShadowTheHedgehog.Components.ChaosModeController.onServerChaosStreak += OnChaosStreak;
            }

            public override void OnUninstall() {
                ShadowTheHedgehog.Components.ChaosModeController.onServerChaosStreak -= OnChaosStreak;
                base.OnUninstall();
            }

            void OnChaosStreak(RoR2.CharacterBody body) {
                // Comparing against the current body means streaks raised for any other player's
                // body are ignored.
                if (body && body == base.GetCurrentBody()) {
                    Grant();
                }
            }
        }
    }
}
