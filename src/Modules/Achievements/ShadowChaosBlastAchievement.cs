/*
 * Grants an achievement when the server reports a ChaosBlast enemy-hit count of at least
 * countRequired for the local player's Shadow body. Server tracking is switched on only while that
 * body requirement holds. The tracker subscribes to the static hit event on install and
 * unsubscribes on uninstall.
 */
using RoR2;
using RoR2.Achievements;

namespace ShadowTheHedgehog.Modules.Achievements {
    [RegisterAchievement("GALDERIOSHADOWPARRYUNLOCKABLE", "ShadowSkills.Parry", null, 3, typeof(ServerTracker))]
    public class ShadowChaosBlastAchievement : BaseAchievement {
        public static int countRequired = 20;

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
                SkillStates.ChaosBlast.onServerEnemiesHit += OnEnemiesHit;
            }

            public override void OnUninstall() {
                SkillStates.ChaosBlast.onServerEnemiesHit -= OnEnemiesHit;
                base.OnUninstall();
            }

            void OnEnemiesHit(RoR2.CharacterBody body, int count) {
                // The body check keeps counts reported for other players' bodies from granting it.
                // With countRequired at 20, a count of 19 does nothing.
                if (body && body == base.GetCurrentBody() && count >= countRequired) {
                    Grant();
                }
            }
        }
    }
}
