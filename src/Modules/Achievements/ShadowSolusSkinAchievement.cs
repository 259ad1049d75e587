/*
 * Grants an achievement when a Solus Heart body dies, either the plain or the offering variant,
 * while the local player is on the Shadow body. The server tracker looks up both body indexes when
 * it is installed. Until it is uninstalled, it watches every character death through the global
 * death event.
 */
using RoR2.Achievements;
using RoR2;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.Modules.Achievements {
    [RegisterAchievement("GALDERIOSHADOWSOLUSSKINUNLOCKABLE", "Skins.Shadow.Alt3", null, 5, typeof(ServerTracker))]
    public class ShadowSolusSkinAchievement : BaseAchievement {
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
            /// <summary>
            /// Both indexes stay None until OnInstall resolves them from the body catalog.
            /// </summary>
            BodyIndex solusHeartIndex = BodyIndex.None;
            BodyIndex solusHeartOfferingIndex = BodyIndex.None;

            public override void OnInstall() {
                base.OnInstall();
                solusHeartIndex = BodyCatalog.FindBodyIndex("SolusHeartBody");
                solusHeartOfferingIndex = BodyCatalog.FindBodyIndex("SolusHeartBody_Offering");
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            }

            public override void OnUninstall() {
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;

                base.OnUninstall();
            }

            void OnCharacterDeath(DamageReport report) {
                // The None check matters because a failed catalog lookup leaves an index at None.
                // Without this guard, a death with an unknown victim would match it and grant the
                // achievement.
                if (report == null || report.victimBodyIndex == BodyIndex.None) return;

                // The killer is not checked; the victim's body alone decides.
                if (report.victimBodyIndex == solusHeartIndex || report.victimBodyIndex == solusHeartOfferingIndex) {
                    Grant();
                }
            }
        }
    }
}
