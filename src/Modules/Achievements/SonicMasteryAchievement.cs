/*
 * Declares a mastery unlock for the Shadow body. The mastery base class handles it using the body
 * name and difficulty coefficient below, so no server tracker type is passed.
 */
using RoR2;
using RoR2.Achievements;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.Modules.Achievements {
    /// <summary>
    /// The attribute reads the two constants below as its achievement and unlockable identifiers.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class SonicMasteryAchievement : BaseMasteryUnlockable {
        public const string identifier = "GALDERIOSHADOWMASTERYUNLOCKABLE";
        public const string unlockableIdentifier = "Skins.Shadow.Alt1";

        public override string RequiredCharacterBody {
            get {
                return "ShadowTheHedgehog";
            }
        }

        public override float RequiredDifficultyCoefficient {
            get {
                return 3f;
            }
        }
    }
}
