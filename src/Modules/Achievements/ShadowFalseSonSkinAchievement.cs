/*
 * Grants an achievement when the False Son death event fires while the local player is on the
 * Shadow body. Tracking follows the body requirement, and the server tracker hooks the static
 * death event only between install and uninstall.
 */
using RoR2;
using RoR2.Achievements;

namespace ShadowTheHedgehog.Modules.Achievements {
    [RegisterAchievement("GALDERIOSHADOWFALSESONSKINUNLOCKABLE", "Skins.Shadow.Alt2", null, 5, typeof(ServerTracker))]
    public class ShadowFalseSonSkinAchievement : BaseAchievement {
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
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent += OnFalseSonDefeated;
            }

            public override void OnUninstall() {
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent -= OnFalseSonDefeated;

                base.OnUninstall();
            }

            /// <summary>
            /// Neither the body nor the killer is checked, so any False Son death during tracking
            /// counts.
            /// </summary>
            void OnFalseSonDefeated() {
                Grant();
            }
        }
    }
}
