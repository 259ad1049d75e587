/*
 * Sets up a Risk of Rain 2 character mod and then changes game behaviour through hooks. Awake
 * first records which optional plugins are installed and loads assets. It then registers states,
 * buffs, damage types, projectiles, tokens, item displays and two network messages in a fixed
 * order, builds the character and content packs, and installs the hooks last. The hooks add
 * buff-driven stat changes, intercept damage for Chaos Blast and Chaos Control, apply on-hit
 * debuffs, refill the Boost meter on hits, kills and hurts, and draw ammo or countdown numbers on
 * skill icons. They also block other skills while shooting and force config-chosen unlocks at
 * login. The server-side hooks share the lazily cached shadowBodyIndex.
 */
using BepInEx;
using R2API;
using R2API.Utils;
using EmotesAPI;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using HedgehogUtils.Boost;
using System.Security;
using System.Security.Permissions;
using BepInEx.Configuration;
using static BepInEx.BepInDependency;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.Modules.Survivors;
using LoadingScreenFix;
using R2API.Networking;
using LookingGlass.LookingGlassLanguage;
using RiskOfOptions;

namespace ShadowTheHedgehog
{
    /// <summary>
    /// Hard dependencies must be installed and load first. Soft dependencies only change load order
    /// when present. The compatibility level makes every player in a lobby run this mod at the same
    /// version, which the two registered network messages rely on.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.networking")]
    [BepInDependency("com.bepis.r2api.unlockable")]
    [BepInDependency("com.bepis.r2api.items")]
    [BepInDependency("com.bepis.r2api.skins")]
    [BepInDependency("com.bepis.r2api.sound")]
    [BepInDependency("com.bepis.r2api.director")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.ds_gaming.HedgehogUtils")]
    [BepInDependency("com.weliveinasociety.CustomEmotesAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("droppod.lookingglass", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Nebby1999.LoadingScreenFix", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class ShadowTheHedgehogPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// MODUID is the plugin's identity. MODNAME is also the body name passed to
        /// BodyCatalog.FindBodyIndex in the damage and death handlers, so renaming it changes which
        /// body counts as Shadow there.
        /// </summary>
        public const string MODUID = "com.galderio.ShadowTheHedgehog";
        public const string MODNAME = "ShadowTheHedgehog";
        public const string MODVERSION = "0.4.1";

        /// <summary>
        /// The achievement strings in ConfigUnlocks spell this prefix out literally instead of
        /// reading this constant, so changing the constant alone leaves them unchanged.
        /// </summary>
        public const string DEVELOPER_PREFIX = "GALDERIO";

        /// <summary>
        /// Assigned at the start of Awake and never cleared afterwards.
        /// </summary>
        public static ShadowTheHedgehogPlugin instance;

        /// <summary>
        /// All five flags start false and are set once in Awake, before any code that depends on
        /// them. Awake and Hook read them so that calls into optional plugins are made only when
        /// the plugin is present.
        /// </summary>
        public static bool emoteAPILoaded = false;
        public static bool lookingGlassLoaded = false;
        public static bool riskOfOptionsLoaded = false;
        public static bool ancientScepterLoaded = false;
        public static bool loadingScreenFixLoaded = false;

        /// <summary>
        /// Starts as None and is filled by name lookup on the first server damage or death event,
        /// once the body catalog exists. If the lookup also returns None, the field stays None and
        /// the lookup repeats on every later event.
        /// </summary>
        private static BodyIndex shadowBodyIndex = BodyIndex.None;

        /// <summary>
        /// Text colours that replace the skill icon's cooldown colour while ammo or the Uninhibited
        /// countdown is shown. The original colour is stored on the text object so it can be put
        /// back.
        /// </summary>
        private static readonly Color ammoColor = new Color(1f, 0.82f, 0.30f);
        private static readonly Color uninhibitedCountdownColor = new Color(1f, 0.82f, 0.30f);

        /// <summary>
        /// Share of the maximum Boost meter granted per qualifying hit at proc coefficient 1. For
        /// example, with a 100-point meter a hit at proc 1 adds 1 point and a hit at proc 0.5 adds
        /// 0.5.
        /// </summary>
        private const float hitBoostFraction = 0.01f;
        private const float hurtBoostRatio = 0.5f;

        /// <summary>
        /// Order matters throughout Awake. Logging comes first so every later Log.Message works.
        /// Assets load before the loading-screen sprite reads the asset bundle. Config is read
        /// before the options menu wraps its entries. Hooks are installed only after everything
        /// they touch is registered.
        /// </summary>
        private void Awake()
        {
            instance = this;

            Log.Init(Logger);

            // Soft-dependency ordering makes installed optional plugins load earlier, so their IDs
            // are already in the chainloader's table when this runs.
            emoteAPILoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.weliveinasociety.CustomEmotesAPI");
            Log.Message("Emote API exists? " + emoteAPILoaded);
            lookingGlassLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("droppod.lookingglass");
            Log.Message("Looking Glass exists? " + lookingGlassLoaded);
            riskOfOptionsLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");
            Log.Message("Risk of Options exists? " + riskOfOptionsLoaded);
            ancientScepterLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter");
            Log.Message("Ancient Scepter exists? " + ancientScepterLoaded);
            loadingScreenFixLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("Nebby1999.LoadingScreenFix");
            Log.Message("Loading Screen Fix exists? " + loadingScreenFixLoaded);

            // Each Mark call follows the step it is named after, so the timer brackets one
            // registration at a time.
            ShadowTheHedgehog.Modules.LoadTimer.Mark("start");

            ShadowTheHedgehog.Modules.Assets.Initialize();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("ShadowTheHedgehog.Modules.Assets.Initialize");

            // Types from the loading-screen plugin are referenced only inside the called method,
            // so that method is compiled only when the plugin exists.
            if (loadingScreenFixLoaded)
            {
                SonicLoadingScreenSprite();
            }

            // Runs before RiskOfOptionsSetup and before any hook reads the force-unlock entries.
            ShadowTheHedgehog.Modules.Config.ReadConfig();
            ShadowTheHedgehog.Modules.States.RegisterStates();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("States.RegisterStates");
            ShadowTheHedgehog.Modules.Buffs.RegisterBuffs();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("Buffs.RegisterBuffs");
            ShadowTheHedgehog.Modules.DamageTypes.Initialize();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("DamageTypes.Initialize");
            ShadowTheHedgehog.Modules.Projectiles.RegisterProjectiles();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("Projectiles.RegisterProjectiles");
            ShadowTheHedgehog.Modules.Tokens.AddTokens();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("Tokens.AddTokens");
            ShadowTheHedgehog.Modules.ItemDisplays.PopulateDisplays();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("ItemDisplays.PopulateDisplays");

            // Custom network messages must be registered on every peer, which the same-version
            // requirement above ensures.
            NetworkingAPI.RegisterMessageType<ShadowTheHedgehog.Components.ShadowTrickMessage>();
            NetworkingAPI.RegisterMessageType<ShadowTheHedgehog.Components.ShadowGunShotMessage>();

            // The character is built after states, buffs, damage types, projectiles and tokens are
            // registered. Content packs are set up after the character.
            new ShadowTheHedgehog.Modules.Survivors.ShadowTheHedgehogCharacter().Initialize();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("ShadowTheHedgehogCharacter");
            new ShadowTheHedgehog.Modules.ContentPacks().Initialize();
            ShadowTheHedgehog.Modules.LoadTimer.Mark("ContentPacks");

            // The options menu only wraps config entries, so it runs after ReadConfig.
            if (riskOfOptionsLoaded)
            {
                RiskOfOptionsSetup();
            }

            // Hooks go in last, so no callback can fire before buffs and damage types exist.
            Hook();
        }

        /// <summary>
        /// The On. hooks wrap the game's own methods, and each handler calls orig itself. The
        /// events and the stats API add listeners beside other mods. Looking Glass text waits for
        /// RoR2Application.onLoad, after the game's own loading.
        /// </summary>
        private void Hook()
        {
            On.RoR2.HealthComponent.TakeDamage += TakeDamage;
            On.RoR2.FootstepHandler.Footstep_string_GameObject += ShadowFootstep;
            GlobalEventManager.onCharacterDeathGlobal += KillRefillsBoost;
            GlobalEventManager.onServerDamageDealt += DamageRefillsBoost;
            RecalculateStatsAPI.GetStatCoefficients += SonicRecalculateStats;
            On.RoR2.UserProfile.OnLogin += ConfigUnlocks;
            On.RoR2.GenericSkill.ExecuteIfReady += BlockSkillsWhileShooting;
            On.RoR2.UI.SkillIcon.LateUpdate += ShowGunAmmo;
            if (lookingGlassLoaded)
            {
                RoR2Application.onLoad += LookingGlassSetup;
            }
        }

        private static void SonicLoadingScreenSprite()
        {
            // Frames come from one sprite asset's sub-sprites. The per-frame count array has four
            // entries, one for each frame expected.
            Sprite[] sonicLoadingScreenFrames = ShadowTheHedgehog.Modules.Assets.mainAssetBundle.LoadAssetWithSubAssets<Sprite>("SonicLoadingScreen");
            int[] nFramesPerTexture = { 1, 1, 1, 1 };
            LoadingScreenFix.LoadingScreenFix.AddSpriteAnimation(SimpleSpriteAnimationGenerator.CreateSpriteAnimation(sonicLoadingScreenFrames, nFramesPerTexture, 8f));
            Log.Message("Added Shadow loading screen sprite");
        }

        /// <summary>
        /// Registers name and description tokens for the listed buffs, for English only. If the
        /// "en" language is not found, nothing is registered. Some numbers are read from
        /// StaticValues or Guns and follow balance changes. The literal percentages are fixed text
        /// and have to be edited by hand when the matching stat changes.
        /// </summary>
        public static void LookingGlassSetup()
        {
            Language language;
            if (Language.languagesByName.TryGetValue("en", out language))
            {
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.boostBuff,
                    "Shadow Boost",
                    $"Gain <style=cIsUtility>+{StaticValues.boostArmor} armor</style>. If <style=cIsDamage>health</style> is above <style=cIsDamage>90%</style>, gain <style=cIsUtility>+{65}% movement speed</style>. Otherwise, gain <style=cIsUtility>+{35}% movement speed</style>.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.superBoostBuff,
                    "Super Shadow Boost",
                    $"Gain <style=cIsUtility>+{100}% movement speed</style>.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.ballBuff,
                    "Shadow Ball",
                    $"Gain <style=cIsUtility>+{StaticValues.ballArmor} armor</style>.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.chaosSpearDebuff,
                    "Chaos Spear Debuff",
                    $"Reduces <style=cIsUtility>armor</style> by {StaticValues.chaosSpearDebuffArmorReduction} per stack.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.chaosModeBuff,
                    "Chaos Mode",
                    $"Gain <style=cIsDamage>+{15}% damage</style>, <style=cIsUtility>+{StaticValues.chaosModeArmorBonus} armor</style>, <style=cIsUtility>+{15}% movement speed</style> and <style=cIsDamage>+{15}% attack speed</style> while the Boost meter drains.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.chaosControlBuff,
                    "Chaos Control",
                    "<style=cIsUtility>Invincible</style> while teleporting. Enemies that hit you are frozen in time.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.chaosBlastBuff,
                    "Chaos Blast",
                    "Charging a <style=cIsDamage>Chaos Blast</style>: heavily reduced damage taken.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.gunHasteBuff,
                    "Locked and Loaded: Shotgun",
                    $"Gain <style=cIsDamage>+{2.5f}% attack speed</style> per stack.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.gunShredDebuff,
                    "Locked and Loaded: Assault Rifle",
                    $"Reduces <style=cIsUtility>armor</style> by {Guns.shredArmorPerStack} per stack.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.uninhibitedBuff,
                    "Uninhibited",
                    $"Inhibitor Rings off: everything from Chaos Mode, plus <style=cIsDamage>+{50}% damage</style>, <style=cIsDamage>+{25}% attack speed</style> and <style=cIsUtility>+{25}% movement speed</style>. Drains <style=cIsHealth>max health</style> instead of Boost.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.uninhibitedDrainBuff,
                    "Uninhibited Strain",
                    "Max health lost to Uninhibited: <style=cIsHealth>0.1%</style> per stack. Comes back slowly once the rings are back on.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.uninhibitedExhaustedBuff,
                    "Uninhibited Exhausted",
                    "Forced out of Uninhibited: can't move or act, and no Boost comes back.");
                RegisterLookingGlassBuff(language, ShadowTheHedgehog.Modules.Buffs.timeStopDebuff,
                    "Time Stop",
                    "<style=cIsUtility>Frozen in time</style>: cannot move or act.");
            }
        }

        /// <summary>
        /// Token keys are built from the BuffDef's internal name, so each buff gets a NAME_ and a
        /// DESCRIPTION_ token keyed to that name.
        /// </summary>
        private static void RegisterLookingGlassBuff(Language language, BuffDef buff, string name, string description)
        {
            LookingGlassLanguageAPI.SetupToken(language, "NAME_" + buff.name, name);
            LookingGlassLanguageAPI.SetupToken(language, "DESCRIPTION_" + buff.name, description);
        }

        /// <summary>
        /// Each checkbox wraps a config entry. The force-unlock entries also get a SettingChanged
        /// handler, so ticking one in the menu applies the unlock right away instead of only at the
        /// next login through ConfigUnlocks. The homing-attack and logging checkboxes have no
        /// change handler.
        /// </summary>
        private static void RiskOfOptionsSetup()
        {
            ModSettingsManager.SetModIcon(ShadowTheHedgehog.Modules.ShadowModel.Icon("texShadowPortrait"));
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.KeyPressHomingAttack()));
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.ForceUnlockParry()));
            ShadowTheHedgehog.Modules.Config.ForceUnlockParry().SettingChanged += ShadowTheHedgehogCharacter.UnlockParryConfig;
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.ForceUnlockMastery()));
            ShadowTheHedgehog.Modules.Config.ForceUnlockMastery().SettingChanged += ShadowTheHedgehogCharacter.UnlockMasteryConfig;
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.ForceUnlockUninhibited()));
            ShadowTheHedgehog.Modules.Config.ForceUnlockUninhibited().SettingChanged += ShadowTheHedgehogCharacter.UnlockUninhibitedConfig;
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.ForceUnlockFalseSonSkin()));
            ShadowTheHedgehog.Modules.Config.ForceUnlockFalseSonSkin().SettingChanged += ShadowTheHedgehogCharacter.UnlockFalseSonSkinConfig;
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.ForceUnlockSolusSkin()));
            ShadowTheHedgehog.Modules.Config.ForceUnlockSolusSkin().SettingChanged += ShadowTheHedgehogCharacter.UnlockSolusSkinConfig;
            ModSettingsManager.AddOption(new RiskOfOptions.Options.CheckBoxOption(ShadowTheHedgehog.Modules.Config.EnableLogs()));
        }

        /// <summary>
        /// Runs for every body on every stat recalculation, so each block checks for its own buff.
        /// Bonuses are added to the API's shared accumulators, so other mods' changes combine with
        /// these. Stacked debuffs scale with buff count: for example, 3 Chaos Spear stacks remove
        /// three times the per-stack armour.
        /// </summary>
        private void SonicRecalculateStats(CharacterBody self, RecalculateStatsAPI.StatHookEventArgs stats)
        {
            if (!self)
            {
                return;
            }

            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.boostBuff))
            {
                // The power-boost check picks the larger or smaller listed speed coefficient.
                // Armour is added the same way in either case.
                BoostLogic.BoostStats(self, stats, PowerBoostLogic.ShouldPowerBoost(self) ? StaticValues.powerBoostListedSpeedCoefficient : StaticValues.boostListedSpeedCoefficient);
                stats.armorAdd += StaticValues.boostArmor;
            }
            // Both boost buffs at once apply both blocks, giving twice the boost armour and two
            // BoostStats calls.
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.superBoostBuff)) //prefer to keep these as parallel ifs which can ideally stack for more speed
            {
                BoostLogic.BoostStats(self, stats, StaticValues.superBoostListedSpeedCoefficient);
                stats.armorAdd += StaticValues.boostArmor;
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.ballBuff))
            {
                stats.armorAdd += StaticValues.ballArmor;
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.sonicBoomDebuff))
            {
                stats.armorAdd -= StaticValues.sonicBoomDebuffArmorReduction * self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.sonicBoomDebuff);
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosModeBuff))
            {
                stats.damageMultAdd += StaticValues.chaosModeDamageBonus;
                stats.armorAdd += StaticValues.chaosModeArmorBonus;
                stats.moveSpeedMultAdd += StaticValues.chaosModeMoveSpeedBonus;
                stats.attackSpeedMultAdd += StaticValues.chaosModeAttackSpeedBonus;
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.uninhibitedBuff))
            {
                stats.damageMultAdd += StaticValues.uninhibitedDamageBonus;
                stats.attackSpeedMultAdd += StaticValues.uninhibitedAttackSpeedBonus;
                stats.moveSpeedMultAdd += StaticValues.uninhibitedMoveSpeedBonus;
            }
            // Each drain stack lowers max health by 0.1% through the curse multiplier, with a
            // floor at 5%. For example, 100 stacks give healMult 0.9 and multiply curse by about
            // 1.111, leaving about 90% of max health. At 950 or more stacks healMult clamps to
            // 0.05 and curse is multiplied by 20.
            int uninhibitedDrainStacks = self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.uninhibitedDrainBuff);
            if (uninhibitedDrainStacks > 0)
            {
                float healMult = Mathf.Max(0.05f, 1f - uninhibitedDrainStacks / 1000f);
                stats.curseTotalMult *= 1f / healMult;
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.timeStopDebuff))
            {
                // Reduction multipliers divide the stat by one plus their sum, so +9 leaves about
                // a tenth of attack and move speed. The freeze component is added only if the body
                // does not already have one, so repeated recalculations never stack it.
                stats.attackSpeedReductionMultAdd += 9f;
                stats.moveSpeedReductionMultAdd += 9f;
                if (!self.GetComponent<TimeStopFreezer>())
                {
                    self.gameObject.AddComponent<TimeStopFreezer>();
                }
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosSpearDebuff))
            {
                stats.armorAdd -= StaticValues.chaosSpearDebuffArmorReduction * self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.chaosSpearDebuff);
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.gunHasteBuff))
            {
                stats.attackSpeedMultAdd += Guns.hasteAttackSpeedPerStack * self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.gunHasteBuff);
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.gunShredDebuff))
            {
                stats.armorAdd -= Guns.shredArmorPerStack * self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.gunShredDebuff);
            }
            if (self.HasBuff(ShadowTheHedgehog.Modules.Buffs.crossSlashDebuff))
            {
                stats.armorAdd -= StaticValues.superSonicBoomDebuffArmorReduction * self.GetBuffCount(ShadowTheHedgehog.Modules.Buffs.crossSlashDebuff);
            }
        }

        // moves Shadow's left-toe steps to the right foot, and mutes the step sound right after ShadowAnimator played its own
        private void ShadowFootstep(On.RoR2.FootstepHandler.orig_Footstep_string_GameObject orig, FootstepHandler self, string childName, GameObject footstepEffect)
        {
            // A step counts as Shadow's own when ShadowAnimator logged one less than 0.2 seconds
            // ago. For example, a step logged at 10.00 and a footstep event at 10.15 gives 0.15
            // and is muted. Bodies without ShadowAnimator pass through unchanged.
            ShadowAnimator animator = self ? self.GetComponent<ShadowAnimator>() : null;
            bool ownStep = animator && Time.time - animator.lastOwnStepTime < 0.2f;
            if (childName == "ToeL" && self && self.GetComponent<ShadowAnimator>())
            {
                ChildLocator childLocator = self.GetComponent<ChildLocator>();
                // Prefers the ToeR child and falls back to FootR when the child locator lacks it,
                // so the effect still has a right-foot anchor.
                childName = childLocator && childLocator.FindChild("ToeR") ? "ToeR" : "FootR";
            }
            if (ownStep)
            {
                // Blanking the base sound string only for this one call mutes the sound but still
                // lets the original spawn the step effect. Restoring it afterwards keeps later
                // steps audible.
                string originalBase = self.baseFootstepString;
                self.baseFootstepString = "";
                orig(self, childName, footstepEffect);
                self.baseFootstepString = originalBase;
            }
            else
            {
                orig(self, childName, footstepEffect);
            }
        }

        /// <summary>
        /// Pre-damage checks run on the server only. Chaos Blast rejects the hit outright. Chaos
        /// Control rejects it too and puts Time Stop on the attacker, but only when the hit is not
        /// already rejected, so when both buffs are present Chaos Blast wins and no freeze is
        /// applied. After the original runs, rejected hits apply nothing further. The gun-haste
        /// stack is given before the alive check, so killing blows still count. Shred and Chaos
        /// Spear effects only go on victims that survive.
        /// </summary>
        private void TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damage)
        {
            if (NetworkServer.active && self && self.body && self.body.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosBlastBuff) && damage != null)
            {
                damage.rejected = true;
            }
            if (NetworkServer.active && self && self.body && self.body.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosControlBuff) && damage != null && !damage.rejected)
            {
                damage.rejected = true;
                if (damage.attacker)
                {
                    CharacterBody attackerBody = damage.attacker.GetComponent<CharacterBody>();
                    // Self-inflicted hits never freeze their own body.
                    if (attackerBody && attackerBody != self.body)
                    {
                        attackerBody.AddTimedBuff(ShadowTheHedgehog.Modules.Buffs.timeStopDebuff, StaticValues.timeStopDuration);
                    }
                }
            }

            orig(self, damage);

            // The mark is applied through the attacker's ChaosModeController, and only when the
            // victim is still alive. If the attacker has no such controller, nothing happens.
            if (NetworkServer.active && damage != null && !damage.rejected && damage.attacker
                && DamageAPI.HasModdedDamageType(ref damage.damageType, ShadowTheHedgehog.Modules.DamageTypes.chaosMarkFinisher)
                && self && self.alive && self.body)
            {
                ChaosModeController markController = damage.attacker.GetComponent<ChaosModeController>();
                if (markController)
                {
                    markController.ServerApplyMark(self.body);
                }
            }
            if (NetworkServer.active && damage != null && !damage.rejected && DamageAPI.HasModdedDamageType(ref damage.damageType, ShadowTheHedgehog.Modules.DamageTypes.gunHaste) && damage.attacker)
            {
                // Adds a haste stack to the attacker and refreshes all stacks, with a 4-second
                // duration and a cap of 20 stacks as passed here.
                ShadowTheHedgehog.Modules.Buffs.AddStackRefreshAll(damage.attacker.GetComponent<CharacterBody>(), ShadowTheHedgehog.Modules.Buffs.gunHasteBuff, 4f, 20);
            }
            if (!NetworkServer.active || !self || !self.alive || !self.body)
            {
                return;
            }
            if (damage != null && !damage.rejected && DamageAPI.HasModdedDamageType(ref damage.damageType, ShadowTheHedgehog.Modules.DamageTypes.gunShred))
            {
                ShadowTheHedgehog.Modules.Buffs.AddStackRefreshAll(self.body, ShadowTheHedgehog.Modules.Buffs.gunShredDebuff, Guns.shredDuration, Guns.shredMaxStacks);
            }
            // Levels are tried from index 0 upward, and the first modded type the hit carries
            // wins. The debuff is applied before the stun check, so victims that cannot be stunned
            // still lose armour, and the loop ends there in both cases. The duration and stun
            // arrays are indexed by the same level.
            for (int spearLevel = 0; spearLevel < ShadowTheHedgehog.Modules.DamageTypes.chaosSpearLevel.Length; spearLevel++)
            {
                if (!damage.rejected && DamageAPI.HasModdedDamageType(ref damage.damageType, ShadowTheHedgehog.Modules.DamageTypes.chaosSpearLevel[spearLevel]))
                {
                    float stunDuration = ShadowTheHedgehog.Modules.StaticValues.chaosSpearStunDuration[spearLevel];
                    self.body.AddTimedBuff(ShadowTheHedgehog.Modules.Buffs.chaosSpearDebuff, ShadowTheHedgehog.Modules.StaticValues.chaosSpearDebuffDuration[spearLevel]);
                    SetStateOnHurt setStateOnHurt = self.GetComponent<SetStateOnHurt>();
                    if (!setStateOnHurt || !setStateOnHurt.canBeStunned)
                    {
                        break;
                    }
                    setStateOnHurt.SetStun(stunDuration);
                    break;
                }
            }
        }

        // fires for both killing blows and damage on living targets, so the boost refunds on both without touching TakeDamage
        private void DamageRefillsBoost(DamageReport report)
        {
            // onServerDamageDealt fires on the server only. The active check and null guards also
            // cover reports without damage info.
            if (!NetworkServer.active || report == null || report.damageInfo == null)
            {
                return;
            }
            if (shadowBodyIndex == BodyIndex.None)
            {
                shadowBodyIndex = BodyCatalog.FindBodyIndex(MODNAME);
            }
            // Self-damage refills nothing for either side.
            if (report.attackerBody == report.victimBody)
            {
                return;
            }
            CharacterBody attackerBody = report.attackerBody;
            // Any attacker holding the Uninhibited buff regains on direct hits, whatever its body.
            // Damage-over-time ticks and zero-proc hits are excluded, and the regain scales with a
            // proc coefficient capped at 1.
            if (attackerBody && attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.uninhibitedBuff) && report.damageInfo.procCoefficient > 0f && report.dotType == DotController.DotIndex.None)
            {
                UninhibitedController uninhibitedController = UninhibitedController.Get(attackerBody);
                if (uninhibitedController)
                {
                    uninhibitedController.ServerRegain(StaticValues.uninhibitedRegainPerHit * Mathf.Min(1f, report.damageInfo.procCoefficient));
                }
            }
            // The Chaos Mode path needs a direct hit with no proc chain, a Shadow attacker in
            // Chaos Mode, and neither Chaos Blast nor Uninhibited active. CanGainFightBoost
            // excludes Chaos Mode, so only one of the next two branches can run for the same hit.
            if (attackerBody && attackerBody.bodyIndex == shadowBodyIndex && attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosModeBuff)
                && !attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosBlastBuff) && !attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.uninhibitedBuff)
                && report.dotType == DotController.DotIndex.None && report.damageInfo.procChainMask.mask == 0u && report.damageInfo.procCoefficient > 0f)
            {
                DamageSource damageSource = report.damageInfo.damageType.damageSource;
                ChaosModeController chaosController = attackerBody.GetComponent<ChaosModeController>();
                BoostLogic chaosBoostLogic = attackerBody.GetComponent<BoostLogic>();
                if ((damageSource & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility)) != 0 && (damageSource & DamageSource.Special) == 0
                    && chaosController && chaosBoostLogic && chaosBoostLogic.boostExists)
                {
                    float procScale = Mathf.Min(1f, report.damageInfo.procCoefficient);
                    // Boost is drawn from the controller's fight pool and mark pools, and the
                    // returned amount is scaled into meter points. For example, a 100-point meter
                    // with 2 returned gives 100 × 0.01 × 2 = 2 points.
                    float boostTaken = chaosController.ServerTakeFightBoost(StaticValues.chaosModeBoostPerHit * procScale);
                    boostTaken += chaosController.ServerTakeMarkBoost(report.victimBody, procScale);
                    if (boostTaken > 0f)
                    {
                        chaosBoostLogic.AddBoost(chaosBoostLogic.maxBoostMeter * hitBoostFraction * boostTaken);
                    }
                }
            }
            // A non-zero proc chain mask marks hits caused by item procs. These are excluded along
            // with DoT ticks, so each direct hit refills at most once.
            if (attackerBody && attackerBody.bodyIndex == shadowBodyIndex && CanGainFightBoost(attackerBody)
                && report.dotType == DotController.DotIndex.None && report.damageInfo.procChainMask.mask == 0u && report.damageInfo.procCoefficient > 0f)
            {
                DamageSource damageSource = report.damageInfo.damageType.damageSource;
                // only primary, secondary and utility hits count, never the special
                if ((damageSource & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility)) != 0 && (damageSource & DamageSource.Special) == 0)
                {
                    BoostLogic boostLogic = attackerBody.GetComponent<BoostLogic>();
                    if (boostLogic && boostLogic.boostExists)
                    {
                        // For example, a 100-point meter and a proc 0.5 hit add 0.5 points. Proc
                        // coefficients above 1 are capped and add at most 1.
                        boostLogic.AddBoost(boostLogic.maxBoostMeter * hitBoostFraction * Mathf.Min(1f, report.damageInfo.procCoefficient));
                    }
                }
            }
            CharacterBody victimBody = report.victimBody;
            // Being hurt refills up to a quarter of the meter, scaled by the share of combined
            // health the hit removed. For example, losing 20% of health adds 0.25 × 0.2 = 5% of
            // the meter. A hit of 100% or more adds the full 25%.
            if (victimBody && victimBody.bodyIndex == shadowBodyIndex && CanGainFightBoost(victimBody) && victimBody.healthComponent && report.damageDealt > 0f)
            {
                BoostLogic boostLogic = victimBody.GetComponent<BoostLogic>();
                float maxHealth = victimBody.healthComponent.fullCombinedHealth;
                if (boostLogic && boostLogic.boostExists && maxHealth > 0f)
                {
                    boostLogic.AddBoost(boostLogic.maxBoostMeter * 0.25f * Mathf.Clamp01(report.damageDealt / maxHealth));
                }
            }
        }

        /// <summary>
        /// True only while neither Chaos Blast nor Chaos Mode is active. Both the hit and the hurt
        /// refills use it.
        /// </summary>
        private static bool CanGainFightBoost(CharacterBody body)
        {
            return !body.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosBlastBuff) && !body.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosModeBuff);
        }

        /// <summary>
        /// Runs on the server for every death that has an attacker body, and uses the same lazy
        /// body-index lookup as the damage handler.
        /// </summary>
        private void KillRefillsBoost(DamageReport report)
        {
            if (!NetworkServer.active || report == null || !report.attackerBody)
            {
                return;
            }

            if (shadowBodyIndex == BodyIndex.None)
            {
                shadowBodyIndex = BodyCatalog.FindBodyIndex(MODNAME);
            }

            if (report.attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.uninhibitedBuff) && report.victimBody)
            {
                UninhibitedController uninhibitedController = UninhibitedController.Get(report.attackerBody);
                if (uninhibitedController)
                {
                    // Boss status is checked before elite status, so an elite boss gives the boss
                    // amount.
                    float regainAmount = report.victimBody.isBoss ? StaticValues.uninhibitedRegainPerBossKill : (report.victimBody.isElite ? StaticValues.uninhibitedRegainPerEliteKill : StaticValues.uninhibitedRegainPerKill);
                    uninhibitedController.ServerRegain(regainAmount);
                }
            }
            // Unlike hit refills, kill refills are still granted during Chaos Mode and
            // Uninhibited. Only Chaos Blast blocks them.
            if (report.attackerBody.bodyIndex == shadowBodyIndex && !report.attackerBody.HasBuff(ShadowTheHedgehog.Modules.Buffs.chaosBlastBuff))
            {
                BoostLogic boostLogic = report.attackerBody.GetComponent<BoostLogic>();
                if (boostLogic && boostLogic.boostExists)
                {
                    boostLogic.AddBoost(boostLogic.maxBoostMeter * StaticValues.killBoostRefillFraction);
                }
            }
        }

        /// <summary>
        /// Runs after the original LateUpdate so its text and colour replace the cooldown number.
        /// The Uninhibited countdown takes priority over gun ammo. ShadowAmmoText, attached to the
        /// text object, remembers the original colour and whether an override is active, so the
        /// colour is restored once when the override ends.
        /// </summary>
        private void ShowGunAmmo(On.RoR2.UI.SkillIcon.orig_LateUpdate orig, RoR2.UI.SkillIcon self)
        {
            orig.Invoke(self);
            if (self && self.targetSkill && self.cooldownText && self.targetSkill.skillDef is ShadowTheHedgehog.Modules.ShadowSkillDefs.UninhibitedSkillDef)
            {
                ShowUninhibitedCountdown(self);
                return;
            }
            if (!self || !self.targetSkill || !self.cooldownText || !(self.targetSkill.skillDef is ShadowTheHedgehog.Modules.ShadowSkillDefs.LockedAndLoadedSkillDef))
            {
                return;
            }
            ShadowGunController gunController = self.targetSkill.GetComponent<ShadowGunController>();
            ShadowAmmoText shadowAmmoText = self.cooldownText.GetComponent<ShadowAmmoText>();
            // Ammo is shown only while a gun is held and ammo is not negative. Otherwise the
            // stored colour is put back, but the text object's visibility is left to the original.
            if (gunController && gunController.heldGun >= 0 && gunController.ammo >= 0)
            {
                if (!shadowAmmoText)
                {
                    shadowAmmoText = self.cooldownText.gameObject.AddComponent<ShadowAmmoText>();
                    shadowAmmoText.originalColor = self.cooldownText.color;
                }
                shadowAmmoText.active = true;
                self.cooldownText.gameObject.SetActive(true);
                self.cooldownText.color = ammoColor;
                self.cooldownText.SetText(gunController.ammo.ToString(), true);
                // Resetting the stored cooldown value makes the original's change check see a
                // difference again, so it rewrites its own number once the override stops.
                self.previousCoolDownInt = -1;
            }
            else if (shadowAmmoText && shadowAmmoText.active)
            {
                shadowAmmoText.active = false;
                self.cooldownText.color = shadowAmmoText.originalColor;
            }
        }

        /// <summary>
        /// Same override pattern as the ammo display, driven by the seconds left on the body. When
        /// the countdown reaches zero, the colour is restored and the text object is hidden instead
        /// of being left visible.
        /// </summary>
        private void ShowUninhibitedCountdown(RoR2.UI.SkillIcon self)
        {
            int secondsLeft = ShadowTheHedgehog.Modules.ShadowSkillDefs.UninhibitedSkillDef.SecondsLeft(self.targetSkill.characterBody);
            ShadowAmmoText shadowAmmoText = self.cooldownText.GetComponent<ShadowAmmoText>();
            if (secondsLeft > 0)
            {
                if (!shadowAmmoText)
                {
                    shadowAmmoText = self.cooldownText.gameObject.AddComponent<ShadowAmmoText>();
                    shadowAmmoText.originalColor = self.cooldownText.color;
                }
                shadowAmmoText.active = true;
                self.cooldownText.gameObject.SetActive(true);
                self.cooldownText.color = uninhibitedCountdownColor;
                self.cooldownText.SetText(secondsLeft.ToString(), true);
                self.previousCoolDownInt = -1;
            }
            else if (shadowAmmoText && shadowAmmoText.active)
            {
                shadowAmmoText.active = false;
                self.cooldownText.color = shadowAmmoText.originalColor;
                self.cooldownText.gameObject.SetActive(false);
            }
        }

        // blocking the press from inside ExecuteIfReady keeps live-but-disallowed skills recharging instead of draining
        private bool BlockSkillsWhileShooting(On.RoR2.GenericSkill.orig_ExecuteIfReady orig, RoR2.GenericSkill self)
        {
            // Bodies without a gun controller, or not shooting, fall straight through to the
            // original. The LockedAndLoaded skill itself is never blocked.
            if (self && self.characterBody)
            {
                ShadowGunController gunController = self.characterBody.GetComponent<ShadowGunController>();
                if (gunController && gunController.IsShooting && !(self.skillDef is ShadowTheHedgehog.Modules.ShadowSkillDefs.LockedAndLoadedSkillDef))
                {
                    // Returning false without calling orig means the press is reported as not
                    // executed.
                    return false;
                }
            }
            return orig.Invoke(self);
        }

        /// <summary>
        /// Runs after the original login so the profile's achievements are loaded before checking.
        /// Each unlock is added only when it is missing and its config entry is true. Setting an
        /// entry back to false never removes an unlock that was already granted.
        /// </summary>
        private void ConfigUnlocks(On.RoR2.UserProfile.orig_OnLogin orig, RoR2.UserProfile self)
        {
            orig.Invoke(self);

            // These achievement names must match the registered unlockables, which use the
            // GALDERIO prefix.
            if (!self.HasAchievement("GALDERIOSHADOWPARRYUNLOCKABLE") && ShadowTheHedgehog.Modules.Config.ForceUnlockParry().Value)
            {
                self.AddAchievement("GALDERIOSHADOWPARRYUNLOCKABLE", true);
            }
            if (!self.HasAchievement("GALDERIOSHADOWMASTERYUNLOCKABLE") && ShadowTheHedgehog.Modules.Config.ForceUnlockMastery().Value)
            {
                self.AddAchievement("GALDERIOSHADOWMASTERYUNLOCKABLE", true);
            }
            if (!self.HasAchievement("GALDERIOSHADOWUNINHIBITEDUNLOCKABLE") && ShadowTheHedgehog.Modules.Config.ForceUnlockUninhibited().Value)
            {
                self.AddAchievement("GALDERIOSHADOWUNINHIBITEDUNLOCKABLE", true);
            }
            if (!self.HasAchievement("GALDERIOSHADOWFALSESONSKINUNLOCKABLE") && ShadowTheHedgehog.Modules.Config.ForceUnlockFalseSonSkin().Value)
            {
                self.AddAchievement("GALDERIOSHADOWFALSESONSKINUNLOCKABLE", true);
            }
            if (!self.HasAchievement("GALDERIOSHADOWSOLUSSKINUNLOCKABLE") && ShadowTheHedgehog.Modules.Config.ForceUnlockSolusSkin().Value)
            {
                self.AddAchievement("GALDERIOSHADOWSOLUSSKINUNLOCKABLE", true);
            }
        }
    }
}
