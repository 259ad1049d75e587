/*
 * Builds a playable RoR2 survivor through the SurvivorBase Initialize overrides: body stats,
 * renderer, hitboxes, unlockables, skill families with super-form and scepter variants, and skins.
 * The overrides share the static UnlockableDef and SkillDef fields. InitializeUnlockables
 * therefore has to run before InitializeSkills and InitializeSkins, which pass those defs as gates
 * or change them. Inside InitializeSkills each basic SkillDefInfo is turned into a def first, then
 * edited again to build its super version, and the scepter boosts are registered only after the
 * super boost exists. The static config handlers read a force-unlock setting and grant or revoke
 * the matching achievement and unlockable on the first local user's profile.
 */
using BepInEx.Configuration;
using EmotesAPI;
using HedgehogUtils;
using HedgehogUtils.Boost.SkillDefs;
using HedgehogUtils.Forms;
using HedgehogUtils.Forms.SkillDefs;
using HedgehogUtils.Forms.SuperForm;
using HedgehogUtils.Miscellaneous;
using RoR2;
using RoR2.Skills;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.Modules.Characters;
using ShadowTheHedgehog.Modules.ShadowSkillDefs;
using ShadowTheHedgehog.SkillStates;
using ShadowTheHedgehog.SkillStates.SuperUpgrades;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ShadowTheHedgehog.Modules.SkillDefs;

namespace ShadowTheHedgehog.Modules.Survivors {
	internal class ShadowTheHedgehogCharacter : SurvivorBase {
		//used when building your character using the prefabs you set up in unity
		public override string prefabBodyName => "ShadowTheHedgehog";
		//the name of the body prefab in your asset bundle, usually YourBodyNamePREFAB
		public override string assetBodyName => "SonicTheHedgehog";
		
		public override string survivorTokenPrefix => SHADOW_THE_HEDGEHOG_PREFIX;

		/// <summary>
		/// Most localization tokens here start with this value. For example,
		/// SHADOW_THE_HEDGEHOG_PREFIX + "NAME" gives GALDERIO_SHADOW_THE_HEDGEHOG_BODY_NAME, and
		/// the skill tokens built from "GALDERIO" + "_SHADOW_THE_HEDGEHOG_BODY_..." begin the same
		/// way. The momentum passive tokens are the exception.
		/// </summary>
		public const string SHADOW_THE_HEDGEHOG_PREFIX = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_";

		/// <summary>
		/// Unlock gates created in InitializeUnlockables. InitializeSkills, InitializeSkins and the
		/// force-unlock handlers read them later, and they stay null until InitializeUnlockables
		/// has run.
		/// </summary>
		private static UnlockableDef masterySkinUnlockableDef;
		private static UnlockableDef parryUnlockableDef;
		private static UnlockableDef uninhibitedUnlockableDef;
		private static UnlockableDef falseSonSkinUnlockableDef;
		private static UnlockableDef solusSkinUnlockableDef;

		/// <summary>
		/// The basic skill defs built in InitializeSkills are kept here. SonicSkillDefs.Initialize
		/// and ScepterSkill read them back after all of them exist.
		/// </summary>
		public static SkillDefs.MeleeSkillDef primarySkillDef;
		public static SkillDef sonicBoomSkillDef;
		public static BoostSkillDef boostSkillDef;
		public static SkillDef grandSlamSkillDef;
		public static SkillDef uninhibitedSkillDef;
		public static SkillDef tomPunchSkillDef;
		public static SkillDef superSonicSkillDef;
		public static SkillDef momentumPassiveDef;

		/// <summary>
		/// Alternate secondary that runs on the separate ShadowGun state machine rather than Body,
		/// and is offered only behind parryUnlockableDef.
		/// </summary>
		public static ShadowSkillDefs.LockedAndLoadedSkillDef lockedAndLoadedSkillDef;



		public override UnlockableDef characterUnlockableDef => null;
		public override Type characterMainState => typeof(SkillStates.SonicEntityState);

		public override ItemDisplaysBase itemDisplays => null;

		public override ConfigEntry<bool> characterEnabledConfig => null;

		/// <summary>
		/// These initializers call ShadowModel.Icon, Assets.LoadCrosshair and
		/// LegacyResourcesAPI.Load during static initialization. The instance property below reads
		/// _bodyInfo, so those loads have already run by the time the first instance is
		/// constructed.
		/// </summary>
		private static BodyInfo _bodyInfo = new BodyInfo {
			bodyName = "ShadowTheHedgehog",
			bodyNameToken = SHADOW_THE_HEDGEHOG_PREFIX + "NAME",
			subtitleNameToken = SHADOW_THE_HEDGEHOG_PREFIX + "SUBTITLE",

			characterPortrait = ShadowModel.Icon("texShadowPortrait").texture,
			bodyColor = new Color(0.85f, 0.1f, 0.1f),
			// hitbox names: Sword, Ball, LargeBall, Stomp, FollowUp
			crosshair = Assets.LoadCrosshair("Standard"),
			podPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

			maxHealth = 110f,
			healthRegen = 1f,
			armor = 0f,

			jumpCount = 2,
		};
		public override BodyInfo bodyInfo { get; set; } = _bodyInfo;

		/// <summary>
		/// One renderer entry: the child named "Model" gets the hopoo matSonic material with its
		/// specular strength set to 0.15.
		/// </summary>
		public override CustomRendererInfo[] customRendererInfos { get; set; } = new CustomRendererInfo[] {
			new CustomRendererInfo
				{
					childName = "Model",
					material = Materials.Specular(Materials.CreateHopooMaterial("matSonic"), 0.15f),
				},
		};

		public override void InitializeCharacter() {
			base.InitializeCharacter();
			// Replaces the death state on the body prefab's CharacterDeathBehavior with
			// ShadowDeath. GetComponent is used without a check, so the prefab must already carry
			// that component.
			bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new EntityStates.SerializableEntityStateType(typeof(ShadowDeath));
		}
		public override void InitializeUnlockables() {
			// Each def is created as a ScriptableObject, given an icon, a cachedName and a name
			// token, and then registered with Content. The name token wraps the bare achievement
			// id that the handlers pass to AddAchievement: GALDERIOSHADOWMASTERYUNLOCKABLE sits
			// inside ACHIEVEMENT_GALDERIOSHADOWMASTERYUNLOCKABLE_NAME.
			masterySkinUnlockableDef = UnityEngine.ScriptableObject.CreateInstance<RoR2.UnlockableDef>();
			masterySkinUnlockableDef.achievementIcon = ShadowModel.Icon("texMetalSkin");
			masterySkinUnlockableDef.cachedName = "Skins.Shadow.Alt1";
			masterySkinUnlockableDef.nameToken = "ACHIEVEMENT_GALDERIOSHADOWMASTERYUNLOCKABLE_NAME";
			Content.AddUnlockableDef(masterySkinUnlockableDef);

			parryUnlockableDef = UnityEngine.ScriptableObject.CreateInstance<RoR2.UnlockableDef>();
			// CreateLockedAndLoaded later replaces this icon with the first gun's icon.
			parryUnlockableDef.achievementIcon = ShadowModel.Icon("texGunPistol");
			parryUnlockableDef.cachedName = "ShadowSkills.Parry";
			parryUnlockableDef.nameToken = "ACHIEVEMENT_GALDERIOSHADOWPARRYUNLOCKABLE_NAME";
			Content.AddUnlockableDef(parryUnlockableDef);

			uninhibitedUnlockableDef = UnityEngine.ScriptableObject.CreateInstance<RoR2.UnlockableDef>();
			uninhibitedUnlockableDef.achievementIcon = ShadowModel.Icon("texUninhibitedIcon");
			uninhibitedUnlockableDef.cachedName = "ShadowSkills.Uninhibited";
			uninhibitedUnlockableDef.nameToken = "ACHIEVEMENT_GALDERIOSHADOWUNINHIBITEDUNLOCKABLE_NAME";
			Content.AddUnlockableDef(uninhibitedUnlockableDef);

			// The two reskin unlocks go through SkinUnlockable, which builds the name token from
			// the bare achievement id.
			falseSonSkinUnlockableDef = SkinUnlockable("Skins.Shadow.Alt2", "GALDERIOSHADOWFALSESONSKINUNLOCKABLE", "texFalseSonSkin");
			solusSkinUnlockableDef = SkinUnlockable("Skins.Shadow.Alt3", "GALDERIOSHADOWSOLUSSKINUNLOCKABLE", "texSolusSkin");
		}
		/// <summary>
		/// Example: achievement "GALDERIOSHADOWSOLUSSKINUNLOCKABLE" gives the nameToken
		/// "ACHIEVEMENT_GALDERIOSHADOWSOLUSSKINUNLOCKABLE_NAME", and UnlockSolusSkinConfig hands
		/// ForceUnlock the same bare id. The ?? switches to the main skin icon only when Icon
		/// returns a real null reference, because ?? skips Unity's overloaded null check.
		/// </summary>
		private static RoR2.UnlockableDef SkinUnlockable(string cachedName, string achievement, string icon) {
			var def = UnityEngine.ScriptableObject.CreateInstance<RoR2.UnlockableDef>();
			def.achievementIcon = ShadowModel.Icon(icon) ?? ShadowModel.Icon("texMainSkin");
			def.cachedName = cachedName;
			def.nameToken = "ACHIEVEMENT_" + achievement + "_NAME";
			Content.AddUnlockableDef(def);
			return def;
		}

		/// <summary>
		/// Each named child on the body's ChildLocator becomes a hitbox group on the model object,
		/// under the string given here. The parry follow-up child is registered as "FollowUp", not
		/// under its child name.
		/// </summary>
		public override void InitializeHitboxes() {
			ChildLocator childLocator = bodyPrefab.GetComponentInChildren<ChildLocator>();
			Transform hitboxTransform;

			hitboxTransform = childLocator.FindChild("SwordHitbox");
			Prefabs.SetupHitbox(prefabCharacterModel.gameObject, hitboxTransform, "Sword");

			hitboxTransform = childLocator.FindChild("BallHitbox");
			Prefabs.SetupHitbox(prefabCharacterModel.gameObject, hitboxTransform, "Ball");

			hitboxTransform = childLocator.FindChild("LargeBallHitbox");
			Prefabs.SetupHitbox(prefabCharacterModel.gameObject, hitboxTransform, "LargeBall");

			hitboxTransform = childLocator.FindChild("StompHitbox");
			Prefabs.SetupHitbox(prefabCharacterModel.gameObject, hitboxTransform, "Stomp");

			Transform parryHitboxTransform = childLocator.FindChild("ParryFollowUpHitbox");
			Prefabs.SetupHitbox(prefabCharacterModel.gameObject, parryHitboxTransform, "FollowUp");
		}

		/// <summary>
		/// Called when the parry force-unlock setting changes. When the setting is on, it grants
		/// the achievement and unlock if missing. When off, it takes them back. It does nothing when
		/// no local user profile exists.
		/// </summary>
		public static void UnlockParryConfig(object sender, EventArgs e) {
			Log.Message("Unlock Parry Attempt");
			// Takes the profile of the first non-null local user. If the list is empty or that
			// user has no profile, the handler returns; if there are several local users, only the
			// first is changed.
			UserProfile local = LocalUserManager.readOnlyLocalUsersList.FirstOrDefault(v => v != null)?.userProfile;
			if (local == null)
				return;
			string unlockName = "GALDERIOSHADOWPARRYUNLOCKABLE";
			// The config value is read when the handler is called, so the branch follows the
			// setting as it is at that moment.
			if (Config.ForceUnlockParry().Value) {
				if (!local.HasAchievement(unlockName)) {
					local.AddAchievement(unlockName, true);
				}
				// The achievement and the unlockable are checked separately, so a profile that
				// already holds one of them gets only the missing one.
				if (!local.HasUnlockable(parryUnlockableDef)) {
					local.GrantUnlockable(parryUnlockableDef);
				}
			} else {
				if (local.HasAchievement(unlockName)) {
					// Before the achievement is revoked, every achievement notification panel in
					// instancesList is destroyed, not only one for this achievement.
					foreach (RoR2.UI.AchievementNotificationPanel panel in RoR2.UI.AchievementNotificationPanel.instancesList) {
						UnityEngine.Object.Destroy(panel.gameObject);
					}
					local.RevokeAchievement(unlockName);
				}
				if (local.HasUnlockable(parryUnlockableDef)) {
					local.RevokeUnlockable(parryUnlockableDef);
					// A save is requested only here, after an unlockable is revoked; the grant
					// branch makes no save call.
					local.RequestEventualSave();
				}
			}
		}
		/// <summary>
		/// The uninhibited and skin handlers share ForceUnlock, passing their config value, their
		/// bare achievement id and their def.
		/// </summary>
		public static void UnlockUninhibitedConfig(object sender, EventArgs e) {
			ForceUnlock(Config.ForceUnlockUninhibited().Value, "GALDERIOSHADOWUNINHIBITEDUNLOCKABLE", uninhibitedUnlockableDef);
		}
		public static void UnlockFalseSonSkinConfig(object sender, EventArgs e) {
			ForceUnlock(Config.ForceUnlockFalseSonSkin().Value, "GALDERIOSHADOWFALSESONSKINUNLOCKABLE", falseSonSkinUnlockableDef);
		}
		public static void UnlockSolusSkinConfig(object sender, EventArgs e) {
			ForceUnlock(Config.ForceUnlockSolusSkin().Value, "GALDERIOSHADOWSOLUSSKINUNLOCKABLE", solusSkinUnlockableDef);
		}

		/// <summary>
		/// Same grant and revoke steps as the parry handler, with one more guard. The def is a
		/// Unity object, so !unlockable is true for null or destroyed defs, for example before
		/// InitializeUnlockables has run; the method then returns without touching the profile.
		/// </summary>
		private static void ForceUnlock(bool unlock, string achievementName, UnlockableDef unlockable) {
			UserProfile local = LocalUserManager.readOnlyLocalUsersList.FirstOrDefault(v => v != null)?.userProfile;
			if (local == null || !unlockable)
				return;

			if (unlock) {
				if (!local.HasAchievement(achievementName)) {
					local.AddAchievement(achievementName, true);
				}
				if (!local.HasUnlockable(unlockable)) {
					local.GrantUnlockable(unlockable);
				}
			} else {
				if (local.HasAchievement(achievementName)) {
					foreach (var panel in RoR2.UI.AchievementNotificationPanel.instancesList) {
						UnityEngine.Object.Destroy(panel.gameObject);
					}
					local.RevokeAchievement(achievementName);
				}
				if (local.HasUnlockable(unlockable)) {
					local.RevokeUnlockable(unlockable);
					local.RequestEventualSave();
				}
			}
		}

		/// <summary>
		/// Same flow as the parry handler, for the mastery skin.
		/// </summary>
		public static void UnlockMasteryConfig(object sender, EventArgs e) {
			Log.Message("Unlock Mastery Attempt");
			UserProfile local = LocalUserManager.readOnlyLocalUsersList.FirstOrDefault(v => v != null)?.userProfile;
			if (local == null)
				return;
			string unlockName = "GALDERIOSHADOWMASTERYUNLOCKABLE";
			if (Config.ForceUnlockMastery().Value) {
				if (!local.HasAchievement(unlockName)) {
					local.AddAchievement(unlockName, true);
				}
				if (!local.HasUnlockable(masterySkinUnlockableDef)) {
					local.GrantUnlockable(masterySkinUnlockableDef);
				}
			} else {
				if (local.HasAchievement(unlockName)) {
					foreach (RoR2.UI.AchievementNotificationPanel panel in RoR2.UI.AchievementNotificationPanel.instancesList) {
						UnityEngine.Object.Destroy(panel.gameObject);
					}
					local.RevokeAchievement(unlockName);
				}
				if (local.HasUnlockable(masterySkinUnlockableDef)) {
					local.RevokeUnlockable(masterySkinUnlockableDef);
					local.RequestEventualSave();
				}
			}
		}

		public override void InitializeSkills() {
			// The skill families must exist before the Add*Skills and AddSkillToFamily calls
			// below, which reach them through the body's SkillLocator.
			Skills.CreateSkillFamilies(bodyPrefab, true);
			string prefix = "GALDERIO";

			//PASSIVE

			bodyPrefab.AddComponent<PowerBoostLogic>();
			// Components added here become part of the body prefab, so every body spawned from it
			// carries them.
			bodyPrefab.AddComponent<HomingTracker>();
			bodyPrefab.AddComponent<ChaosModeController>();
			bodyPrefab.AddComponent<StayOnGround>();

			//SUPER

			bodyPrefab.AddComponent<SuperSkillReplacer>();

			//OTHER

			bodyPrefab.AddComponent<ShadowGunController>();
			bodyPrefab.AddComponent<UninhibitedController>();
			bodyPrefab.AddComponent<JitterBoneBlacklist>();
			bodyPrefab.AddComponent<MomentumPassive>();
			bodyPrefab.AddComponent<MetalSonicAnimation>();

			// GetComponent is used without a check, so the body prefab must already have an
			// SfxLocator. These event names set the sounds for death and jumping.
			RoR2.SfxLocator sfxLocator = bodyPrefab.GetComponent<RoR2.SfxLocator>();
			sfxLocator.deathSound = "Play_hedgehogutils_death";
			sfxLocator.jumpSound = "Play_hedgehogutils_jump_ball";

			// EmoteSupport is reached only when the plugin reports the emote API as loaded; see
			// the attribute on that method.
			if (ShadowTheHedgehogPlugin.emoteAPILoaded) {
				EmoteSupport();
			}

			//--------------------------
			//
			//
			//
			//	BASIC SKILLS
			//
			//
			//
			//--------------------------
			

			//primary
			SkillDefInfo primarySkillDefInfo = new SkillDefInfo {
				skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_PRIMARY_MELEE_NAME",
				skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_PRIMARY_MELEE_NAME",
				skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_PRIMARY_MELEE_DESCRIPTION",
				keywordTokens = new string[] { prefix + "_SHADOW_THE_HEDGEHOG_BODY_HOMING_KEYWORD", "DS_GAMING_HEDGEHOG_UTILS_LAUNCH_KEYWORD", prefix + "_SHADOW_THE_HEDGEHOG_BODY_CHAOS_MARK_KEYWORD" },
				skillIcon = ShadowModel.Icon("texMeleeIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.SonicMelee)),
        activationStateMachineName = "Body",
				baseMaxStock = 1,
				baseRechargeInterval = 0f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = EntityStates.InterruptPriority.Skill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = true,
				mustKeyPress = false,
				cancelSprintingOnActivation = true,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
			};
			// The homing state is set after creation.
			primarySkillDef = Skills.CreateSkillDef<SkillDefs.MeleeSkillDef>(primarySkillDefInfo);
			primarySkillDef.homingAttackState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.HomingAttack));

      // primarySkillDefInfo is not thrown away after this. MakeSuperSonicStuff edits it into the
      // super melee, which keeps every setting it does not overwrite, such as stock and sprint
      // handling.
      Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);

			//secondary
			SkillDefInfo sonicBoomSkillDefInfo = new SkillDefInfo {
				skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_SHADOW_BOOM_NAME",
				skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_SHADOW_BOOM_NAME",
				skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_SHADOW_BOOM_DESCRIPTION",
				skillIcon = ShadowModel.Icon("texSonicBoomIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.ChaosSpearCharge)),
				activationStateMachineName = "Body",
				baseMaxStock = StaticValues.chaosSpearMaxStock,
				baseRechargeInterval = StaticValues.chaosSpearRechargeInterval,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = true,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = EntityStates.InterruptPriority.Skill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = true,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
			};
			// Without a type argument, CreateSkillDef gives a plain SkillDef. Chaos spear stock
			// and recharge come from StaticValues, and mustKeyPress means each spear needs a fresh
			// press.
			sonicBoomSkillDef = Skills.CreateSkillDef(sonicBoomSkillDefInfo);
			Skills.AddSecondarySkills(bodyPrefab, sonicBoomSkillDef);

			lockedAndLoadedSkillDef = CreateLockedAndLoaded(prefix);
			// Added to the same secondary family as the chaos spear, but only selectable once
			// parryUnlockableDef is unlocked.
			Skills.AddSkillToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, lockedAndLoadedSkillDef, parryUnlockableDef);

			//utility
			SkillDefInfo boostSkillDefInfo = new SkillDefInfo {
				skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_UTILITY_BOOST_NAME",
				skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_UTILITY_BOOST_NAME",
				skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_UTILITY_BOOST_DESCRIPTION",
				skillIcon = ShadowModel.Icon("texBoostIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(NewBoost)),
				activationStateMachineName = "Body",
				baseMaxStock = 1,
				baseRechargeInterval = 0f,
				beginSkillCooldownOnSkillEnd = true,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = false,
				mustKeyPress = true,
				cancelSprintingOnActivation = false,
				rechargeStock = 0,
				requiredStock = 1,
				stockToConsume = 0,
			};
			// The result is stored in a BoostSkillDef field, so ShadowBoostSkillDef must derive
			// from BoostSkillDef. With stockToConsume and rechargeStock both 0 and a full restock
			// on assign, the skill system neither spends nor refills the single stock.
			boostSkillDef = Skills.CreateSkillDef<ShadowSkillDefs.ShadowBoostSkillDef>(boostSkillDefInfo);
			boostSkillDef.boostIdleState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.BoostIdle));
			boostSkillDef.brakeState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.SonicBrake));
			boostSkillDef.boostHUDColor = ShadowColors.boost;

			Skills.AddUtilitySkills(bodyPrefab, boostSkillDef);

			//special
			SkillDefInfo grandSlamSkillDefInfo = new SkillDefInfo {
				skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_GRAND_SLAM_NAME",
				skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_GRAND_SLAM_NAME",
				skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_GRAND_SLAM_DESCRIPTION",
				keywordTokens = new string[] { prefix + "_SHADOW_THE_HEDGEHOG_BODY_HOMING_KEYWORD", prefix + "_SHADOW_THE_HEDGEHOG_BODY_CHAOS_MARK_KEYWORD" },
				skillIcon = ShadowModel.Icon("texGrandSlamIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.ChaosSpecialInput)),
				activationStateMachineName = "Body",
				baseMaxStock = 1,
				baseRechargeInterval = StaticValues.chaosModeCooldown,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = EntityStates.InterruptPriority.Skill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 0
			};
			// With stockToConsume at 0, activating the skill does not spend its stock. Recharge
			// uses chaosModeCooldown; the super version below changes both of these.
			grandSlamSkillDef = Skills.CreateSkillDef<ShadowSkillDefs.ChaosSpecialSkillDef>(grandSlamSkillDefInfo);
			Skills.AddSpecialSkills(bodyPrefab, grandSlamSkillDef);
			// I know using reflection for this is (debatabely) super unnecessary, but I've never used it before somehow and it would be handy for later
			SkillDefInfo uninhibitedSkillDefInfo = (SkillDefInfo)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grandSlamSkillDefInfo, null);
			uninhibitedSkillDefInfo.skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_UNINHIBITED_NAME";
			uninhibitedSkillDefInfo.skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_UNINHIBITED_NAME";
			uninhibitedSkillDefInfo.skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_UNINHIBITED_DESCRIPTION";
			uninhibitedSkillDefInfo.skillIcon = ShadowModel.Icon("texUninhibitedIcon");
			uninhibitedSkillDefInfo.activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.UninhibitedSpecialInput));
			// Unlike grand slam, which needs a fresh press, holding the key is enough to activate
			// this skill.
			uninhibitedSkillDefInfo.mustKeyPress = false;
			ShadowSkillDefs.UninhibitedSkillDef uninhibitedSkillDef = Skills.CreateSkillDef<ShadowSkillDefs.UninhibitedSkillDef>(uninhibitedSkillDefInfo);
			uninhibitedSkillDef.chaosIcon = ShadowModel.Icon("texUninhibitedRedIcon");

			// The class name is needed here because the local variable has the same name as the
			// static field.
			ShadowTheHedgehogCharacter.uninhibitedSkillDef = uninhibitedSkillDef;
			Skills.AddSkillToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, uninhibitedSkillDef, uninhibitedUnlockableDef);

			// These states are registered by hand. Of the four, only UninhibitedSpecialInput is an
			// activation state in this file; Enter, Exit and Knockdown are not referenced by any
			// def here.
			Content.AddEntityState(typeof(UninhibitedSpecialInput));
			Content.AddEntityState(typeof(UninhibitedEnter));
			Content.AddEntityState(typeof(UninhibitedExit));
			Content.AddEntityState(typeof(UninhibitedKnockdown));

			Components.ShadowRings.Init(); // ugh, needs to run somewhere. hust do it here.
			Components.ChaosStreakHUD.Init(); // now I have to do these for the shadow too *groan*
			// Called only after all four basic defs exist. The locked-and-loaded and uninhibited
			// variants are not passed to it.
			SonicSkillDefs.Initialize(primarySkillDef, sonicBoomSkillDef, boostSkillDef, grandSlamSkillDef);
			
			//momentum
			SkillDefInfo momentumPassiveDefInfo = new SkillDefInfo
			{
				skillName = "DS_GAMING_HEDGEHOG_UTILS_MOMENTUM_PASSIVE_NAME",
				skillNameToken = "DS_GAMING_HEDGEHOG_UTILS_MOMENTUM_PASSIVE_NAME",
				skillDescriptionToken = "DS_GAMING_HEDGEHOG_UTILS_MOMENTUM_PASSIVE_DESCRIPTION",
				skillIcon = ShadowModel.Icon("texMomentumIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(SonicEntityState)),
        activationStateMachineName = "Body",
				baseMaxStock = 1,
				baseRechargeInterval = 0f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = false,
				interruptPriority = EntityStates.InterruptPriority.Any,
				resetCooldownTimerOnUse = false,
				isCombatSkill = false,
				mustKeyPress = false,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
			};
			// Misc-slot passive whose activation state is the same SonicEntityState used as the
			// body's main state. It can be interrupted by anything and does not count as a combat
			// skill.
			momentumPassiveDef = Skills.CreateSkillDef(momentumPassiveDefInfo);
			Skills.AddMiscSkills(bodyPrefab, momentumPassiveDef);



			//--------------------------
			//
			//
			//
			//	SUPER SKILLS
			//
			//
			//
			//--------------------------

			MakeSuperSonicStuff(primarySkillDefInfo, sonicBoomSkillDefInfo, boostSkillDefInfo, grandSlamSkillDefInfo);

			// The scepter step must come after MakeSuperSonicStuff, because it registers a
			// replacement for SuperSkillReplacer.boost, which is set only there.
			if (ShadowTheHedgehogPlugin.ancientScepterLoaded) {
				ScepterSkill(boostSkillDefInfo);
			}
		}
		/// <summary>
		/// Guns.Init must run before Guns.all[0] is read, both for the parry unlock icon and for
		/// the skill icon, so Guns.all has to be non-empty. The ShadowGun state machine named in
		/// the def is added first by AddGunStateMachine.
		/// </summary>
		private ShadowSkillDefs.LockedAndLoadedSkillDef CreateLockedAndLoaded(string prefix) {
			Guns.Init();
			AddGunStateMachine();
			parryUnlockableDef.achievementIcon = Guns.all[0].icon;

			Content.AddEntityState(typeof(LockedAndLoaded));
			return Skills.CreateSkillDef<ShadowSkillDefs.LockedAndLoadedSkillDef>(new SkillDefInfo {
				skillName = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_NAME",
				skillNameToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_NAME",
				skillDescriptionToken = prefix + "_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_DESCRIPTION",
				skillIcon = Guns.all[0].icon,
				activationState = new EntityStates.SerializableEntityStateType(typeof(LockedAndLoaded)),
				activationStateMachineName = "ShadowGun",
				baseMaxStock = 1,
				baseRechargeInterval = 8f,
				beginSkillCooldownOnSkillEnd = true,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = EntityStates.InterruptPriority.Any,
				resetCooldownTimerOnUse = false,
				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
			});
		}
		/// <summary>
		/// Adds a second EntityStateMachine named "ShadowGun" that starts and rests in Idle. The
		/// locked-and-loaded skill runs on it, so it can run alongside whatever the Body machine is
		/// doing.
		/// </summary>
		private void AddGunStateMachine() {
			EntityStateMachine gunStateMachine = bodyPrefab.AddComponent<EntityStateMachine>();
			gunStateMachine.customName = "ShadowGun";
			gunStateMachine.initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
			gunStateMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));

			NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
			if (networkStateMachine) {
				// LINQ Append builds a new array, so the result is written back. Without this step
				// the networking component would not include the gun machine.
				networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(gunStateMachine).ToArray();
			}
			CharacterDeathBehavior characterDeathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
			if (characterDeathBehavior) {
				// Adding the gun machine to idleStateMachine lets the death behavior reset it
				// along with the other listed machines when the body dies.
				characterDeathBehavior.idleStateMachine = characterDeathBehavior.idleStateMachine.Append(gunStateMachine).ToArray();
			}
		}

		/// <summary>
		/// Reuses the four basic infos after their defs are built, so the basic defs are
		/// unaffected. Each info gets a new state, tokens and icon; every field not overwritten
		/// carries over.
		/// </summary>
		private void MakeSuperSonicStuff(SkillDefInfo primary, SkillDefInfo sonicBoom, SkillDefInfo boost, SkillDefInfo grandSlam) {
			Log.Message("Making Super Shadow: Starting Stuff");

			primary.activationState = new EntityStates.SerializableEntityStateType(typeof(SuperSonicMelee));
			primary.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_PRIMARY_MELEE_NAME";
			primary.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_PRIMARY_MELEE_NAME";
			primary.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_PRIMARY_MELEE_DESCRIPTION";
			primary.skillIcon = ShadowModel.Icon("texSuperMeleeIcon");

			// Each super def is tied to SuperFormDef.superFormDef through requiredForm and stored
			// in a static field on SuperSkillReplacer.
			SuperSkillReplacer.melee = Skills.CreateSkillDef<RequiresFormMeleeSkillDef>(primary);
			SuperSkillReplacer.melee.requiredForm = HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
			// The super melee gets its own homing state, just as the basic melee has HomingAttack.
			SuperSkillReplacer.melee.homingAttackState = new EntityStates.SerializableEntityStateType(typeof(SuperHomingAttack));

			sonicBoom.activationState = new EntityStates.SerializableEntityStateType(typeof(SuperChaosSpearCharge));
			sonicBoom.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SECONDARY_SHADOW_BOOM_NAME";
			sonicBoom.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SECONDARY_SHADOW_BOOM_NAME";
			sonicBoom.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SECONDARY_SHADOW_BOOM_DESCRIPTION";
			sonicBoom.skillIcon = ShadowModel.Icon("texSuperChaosSpearIcon");

			SuperSkillReplacer.sonicBoom = Skills.CreateSkillDef<HedgehogUtils.Forms.SkillDefs.RequiresFormSkillDef>(sonicBoom);
			SuperSkillReplacer.sonicBoom.requiredForm = HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;

			boost.activationState = new EntityStates.SerializableEntityStateType(typeof(NewSuperBoost));
			boost.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_UTILITY_BOOST_NAME";
			boost.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_UTILITY_BOOST_NAME";
			boost.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_UTILITY_BOOST_DESCRIPTION";
			boost.skillIcon = ShadowModel.Icon("texSuperBoostIcon");

			// Keeps the basic boost's zero-spend stock settings and the same idle and brake
			// states. The HUD color is a fixed color rather than ShadowColors.boost.
			SuperSkillReplacer.boost = Skills.CreateSkillDef<ShadowSkillDefs.ShadowSuperBoostSkillDef>(boost);
			SuperSkillReplacer.boost.requiredForm = HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
			SuperSkillReplacer.boost.boostIdleState = new EntityStates.SerializableEntityStateType(typeof(BoostIdle));
			SuperSkillReplacer.boost.brakeState = new EntityStates.SerializableEntityStateType(typeof(SonicBrake));
			SuperSkillReplacer.boost.boostHUDColor = new Color(1, 0.9f, 0, 1);

			grandSlam.activationState = new EntityStates.SerializableEntityStateType(typeof(SuperChaosSpecialInput));
			grandSlam.activationStateMachineName = "Body";
			// Changes from the basic special: a flat 12 s recharge instead of chaosModeCooldown,
			// one stock spent per use, a cooldown that starts when the skill ends, and sprinting
			// cancelled on activation.
			grandSlam.baseRechargeInterval = 12f;
			grandSlam.beginSkillCooldownOnSkillEnd = true;
			grandSlam.cancelSprintingOnActivation = true;
			grandSlam.stockToConsume = 1;
			grandSlam.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SPECIAL_GRAND_SLAM_NAME";
			grandSlam.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SPECIAL_GRAND_SLAM_NAME";
			grandSlam.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SPECIAL_GRAND_SLAM_DESCRIPTION";
			grandSlam.skillIcon = ShadowModel.Icon("texSuperGrandSlamIcon");

			SuperSkillReplacer.grandSlam = Skills.CreateSkillDef<HedgehogUtils.Forms.SkillDefs.RequiresFormSkillDef>(grandSlam);
			SuperSkillReplacer.grandSlam.requiredForm = HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;

			Log.Message("Making Super Shadow: All Skills");
		}

		/// <summary>
		/// With inlining off, AncientScepter types appear only inside this method, so the JIT does
		/// not need them unless it is called. It is called only when ancientScepterLoaded is true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		private void ScepterSkill(SkillDefInfo boost) {
			Log.Message("Shadow Scepter skill started");
			boost.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SCEPTER_UTILITY_BOOST_NAME";
			boost.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SCEPTER_UTILITY_BOOST_NAME";
			boost.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SCEPTER_UTILITY_BOOST_DESCRIPTION";
			boost.activationState = new EntityStates.SerializableEntityStateType(typeof(NewScepterBoost));
			boost.skillIcon = ShadowModel.Icon("texBoostIcon");

			// Plain scepter boost, registered for the "ShadowTheHedgehog" body as the replacement
			// for boostSkillDef. The return value of RegisterScepterSkill is only logged.
			ShadowSkillDefs.ShadowBoostSkillDef scepterBoost = Skills.CreateSkillDef<ShadowSkillDefs.ShadowBoostSkillDef>(boost);
			scepterBoost.boostIdleState = new EntityStates.SerializableEntityStateType(typeof(BoostIdle));
			scepterBoost.brakeState = new EntityStates.SerializableEntityStateType(typeof(SonicBrake));
			scepterBoost.boostHUDColor = ShadowColors.boost;
			Log.Message("Shadow Scepter skill created? " + AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance.RegisterScepterSkill(scepterBoost, "ShadowTheHedgehog", boostSkillDef));

			// The same info is edited again. All five fields changed here are rewritten, so
			// nothing from the plain scepter pass carries into the super scepter def.
			boost.skillName = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SCEPTER_UTILITY_BOOST_NAME";
			boost.skillNameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SCEPTER_UTILITY_BOOST_NAME";
			boost.skillDescriptionToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SUPER_SCEPTER_UTILITY_BOOST_DESCRIPTION";
			boost.activationState = new EntityStates.SerializableEntityStateType(typeof(NewScepterSuperBoost));
			boost.skillIcon = ShadowModel.Icon("texSuperBoostIcon");

			ShadowSkillDefs.ShadowSuperBoostSkillDef scepterSuperBoost = Skills.CreateSkillDef<ShadowSkillDefs.ShadowSuperBoostSkillDef>(boost);
			scepterSuperBoost.requiredForm = HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
			scepterSuperBoost.boostIdleState = new EntityStates.SerializableEntityStateType(typeof(BoostIdle));
			scepterSuperBoost.brakeState = new EntityStates.SerializableEntityStateType(typeof(SonicBrake));
			scepterSuperBoost.boostHUDColor = new Color(1, 0.9f, 0, 1);
			// The super scepter boost replaces SuperSkillReplacer.boost and, like it, needs the
			// super form.
			Log.Message("Super Shadow Scepter skill created? " + AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance.RegisterScepterSkill(
				scepterSuperBoost,
        "ShadowTheHedgehog",
				SuperSkillReplacer.boost
			));
		}


		/// <summary>
		/// Same no-inlining pattern as ScepterSkill, keeping the EmotesAPI types out of callers;
		/// EmoteSupport is called only when emoteAPILoaded is true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		private void EmoteSupport() {
			var sonicEmoteAsset = Assets.mainAssetBundle.LoadAsset<GameObject>("SonicEmoteSupport.prefab");

			CustomEmotesAPI.ImportArmature(bodyPrefab, sonicEmoteAsset, 0, true);
		}

		public override void InitializeSkins() {
			// The body model and the display model each get a controller, and both receive the
			// same skins list.
			ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
			ModelSkinController displaySkinController = displayPrefab.gameObject.AddComponent<ModelSkinController>();

			ChildLocator childLocator = prefabCharacterModel.gameObject.GetComponent<ChildLocator>();

			// All four skins are built from these base renderer infos, and each then swaps in its
			// own material on rendererInfos[0].
			CharacterModel.RendererInfo[] baseRendererInfos = prefabCharacterModel.baseRendererInfos;

			// The order of Add calls sets each skin's index in the arrays: default 0, mastery 1,
			// false son 2, solus 3.
			List<SkinDef> skins = new List<SkinDef>();

			//--------------------------
			//
			//
			//
			//	MAIN SKIN
			//
			//
			//
			//--------------------------
			SkinDef defaultSkin = Skins.CreateSkinDef(
				SHADOW_THE_HEDGEHOG_PREFIX + "DEFAULT_SKIN_NAME",
				ShadowModel.Icon("texMainSkin"),
				baseRendererInfos,
				prefabCharacterModel.gameObject
			);
			// Mesh replacements come from the object named "SonicMesh" in the base renderers.
			defaultSkin.meshReplacements = Skins.GetMeshReplacementsFromObject(baseRendererInfos, "SonicMesh");
			skins.Add(defaultSkin);
			//--------------------------
			//
			//
			//
			//	MASTERY SKIN
			//
			//
			//
			//--------------------------
			SkinDef masterySkin = Skins.CreateSkinDef(
				SHADOW_THE_HEDGEHOG_PREFIX + "MASTERY_SKIN_NAME",
				ShadowModel.Icon("texMetalSkin"),
				baseRendererInfos,
				prefabCharacterModel.gameObject,
				masterySkinUnlockableDef
			);
			masterySkin.meshReplacements = Skins.GetMeshReplacementsFromObject(baseRendererInfos, "SonicMesh");
			{
				// Copies the hopoo matSonic material and sets specular to 0. The Mephiles texture
				// is applied only if it loaded; otherwise the copy keeps its original main
				// texture.
				Material metalMaterial = new Material(Materials.CreateHopooMaterial("matSonic"));
				metalMaterial.name = "matShadowMephiles";
				if (ShadowModel.mephTexture) {
					metalMaterial.SetTexture("_MainTex", ShadowModel.mephTexture);
				}
				metalMaterial.SetFloat("_SpecularStrength", 0f);
				// Only the first renderer's material changes; any other renderers keep their
				// default materials.
				masterySkin.rendererInfos[0].defaultMaterial = metalMaterial;
			}
			skins.Add(masterySkin);
			//--------------------------
			//
			//
			//
			//	FALSE SON SKIN
			//
			//
			//
			//--------------------------
			SkinDef falseSonSkinDef = Reskin(
				SHADOW_THE_HEDGEHOG_PREFIX + "FALSESON_SKIN_NAME",
        "texFalseSonSkin",
        "matShadowTerios",
        ShadowModel.falseSonTexture,
        baseRendererInfos,
				falseSonSkinUnlockableDef
			);
			// The first mesh replacement is swapped only when the Terios mesh loaded and at least
			// one replacement exists, so indexing [0] never runs on a null or empty array.
			if (ShadowModel.teriosMesh && skinDefMeshCount(falseSonSkinDef) > 0) {
				falseSonSkinDef.meshReplacements[0].mesh = ShadowModel.teriosMesh;
			}
			skins.Add(falseSonSkinDef);


			//--------------------------
			//
			//
			//
			//	SOLUS SKIN
			//
			//
			//
			//--------------------------
			SkinDef solusSkinDef = Reskin(
				SHADOW_THE_HEDGEHOG_PREFIX + "SOLUS_SKIN_NAME",
        "texSolusSkin",
        "matShadowSolus",
        ShadowModel.solusTexture,
        baseRendererInfos,
				solusSkinUnlockableDef
			);

			skins.Add(solusSkinDef);


			// Adds super-form versions of the four skins. The false son reskin gets the same
			// teriosMesh used above, and solus gets no mesh.
			SuperFormSupport.Initialize(defaultSkin, masterySkin, baseRendererInfos);
			SuperFormSupport.InitializeReskin(falseSonSkinDef, baseRendererInfos, ShadowModel.falseSonSuperTexture, ShadowModel.teriosMesh, true);
			SuperFormSupport.InitializeReskin(solusSkinDef, baseRendererInfos, ShadowModel.solusSuperTexture, null, false);

			// Each ToArray call makes its own array, but both arrays hold the same SkinDef
			// objects.
			skinController.skins = skins.ToArray();
			displaySkinController.skins = skins.ToArray();
		}
		/// <summary>
		/// Counts mesh replacements, returning 0 when the array is null, so callers can test before
		/// indexing.
		/// </summary>
		private static int skinDefMeshCount(SkinDef skin) {
			if (skin.meshReplacements == null)
				return 0;
			return skin.meshReplacements.Length;
		}

		/// <summary>
		/// Builds a skin gated by the given unlockable. It falls back to the main skin icon when
		/// Icon returns null, and takes its mesh replacements from "SonicMesh".
		/// </summary>
		private SkinDef Reskin(string nameToken, string icon, string materialName, Texture2D texture, CharacterModel.RendererInfo[] baseRendererInfos, UnlockableDef unlockable) {
			SkinDef skin = Skins.CreateSkinDef(
				nameToken,
				ShadowModel.Icon(icon) ?? ShadowModel.Icon("texMainSkin"),
				baseRendererInfos,
        prefabCharacterModel.gameObject,
				unlockable
			);
			skin.meshReplacements = Skins.GetMeshReplacementsFromObject(baseRendererInfos, new[] { "SonicMesh" });
			// The Unity bool check treats a null or destroyed texture as missing. In that case the
			// skin keeps the base material, but it is still created and still gated by its
			// unlockable.
			if (texture) {
				// Copies the material already on renderer 0 and changes only its name and
				// _MainTex, so every other property of the base material carries over.
				Material material = new Material(skin.rendererInfos[0].defaultMaterial);
				material.name = materialName;
				material.SetTexture("_MainTex", texture);
				skin.rendererInfos[0].defaultMaterial = material;
			} else {
				Log.Warning("[Shadow] " + materialName + ": texture missing, using the default one");
			}
			return skin;
		}
	}
}
