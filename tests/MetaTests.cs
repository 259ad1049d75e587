// Jobs 17-22: achievements, Risk of Options settings and the optional mods' integrations, started as the game starts them.
using System;
using System.Linq;
using BepInEx.Configuration;
using HedgehogUtils.Boost;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using Xunit;

public class MetaTests : Game
{
    /// <summary>
    /// Achievement identifiers used by the profile checks.
    /// </summary>
    const string Parry = "GALDERIOSHADOWPARRYUNLOCKABLE", Uninhibited = "GALDERIOSHADOWUNINHIBITEDUNLOCKABLE", FalseSonSkin = "GALDERIOSHADOWFALSESONSKINUNLOCKABLE",
        SolusSkin = "GALDERIOSHADOWSOLUSSKINUNLOCKABLE", Mastery = "GALDERIOSHADOWMASTERYUNLOCKABLE";

    /// <summary>
    /// Each row ties a setting getter to the achievement and unlockable it grants. The getters run
    /// at use time, so every toggle reads the current entry.
    /// </summary>
    static (Func<ConfigEntry<bool>> setting, string achievement, string unlockable)[] ForceUnlocks => new (Func<ConfigEntry<bool>>, string, string)[]
    {
        (Config.ForceUnlockParry, Parry, "ShadowSkills.Parry"), (Config.ForceUnlockMastery, Mastery, "Skins.Shadow.Alt1"),
        (Config.ForceUnlockUninhibited, Uninhibited, "ShadowSkills.Uninhibited"), (Config.ForceUnlockFalseSonSkin, FalseSonSkin, "Skins.Shadow.Alt2"),
        (Config.ForceUnlockSolusSkin, SolusSkin, "Skins.Shadow.Alt3"),
    };

    /// <summary>
    /// Profile of the shared user, put back in Dispose.
    /// </summary>
    readonly UserProfile hostProfile;

    // Each test plays as a freshly logged-in profile, so its grants never reach the other classes' user.
    public MetaTests()
    {
        hostProfile = Host.user.userProfile;
        // Replaces the shared user with a fresh one; the base constructor has already loaded the
        // plugin.
        LocalUserManager.RemoveUser(Host.user);
        Host.user = LocalUserManager.AddUser();
    }

    public override void Dispose()
    {
        // Every force-unlock setting is switched off before the bodies are removed and the saved
        // profile returns. A Normal run is started when there is none or a test changed the
        // difficulty.
        foreach (var f in ForceUnlocks) f.setting().Value = false;
        base.Dispose();
        LocalUserManager.RemoveUser(Host.user);
        Host.user = LocalUserManager.AddUser(hostProfile);
        if (!Run.instance || Run.instance.selectedDifficulty != DifficultyIndex.Normal) Run.Begin(DifficultyIndex.Normal);
        EngineLoop.Step();
    }

    /// <summary>
    /// Both the achievement and its unlockable must be held.
    /// </summary>
    static bool Owns(UserProfile profile, string achievement, string unlockable) => profile.HasAchievement(achievement) && profile.HasUnlockable(UnlockableCatalog.GetUnlockableDef(unlockable));

    static void Press(Action<bool> button, float holdSeconds, float totalSeconds)
    {
        // Step counts come from Time.fixedDeltaTime. At 1/60 s, a 1 s hold within 5 s is 60 steps
        // down, then 240 up.
        for (int i = 0, hold = Mathf.CeilToInt(holdSeconds / Time.fixedDeltaTime); i < Mathf.CeilToInt(totalSeconds / Time.fixedDeltaTime); i++)
        {
            button(i < hold);
            EngineLoop.Step();
        }
    }

    void Ring(int count, float radius)
    {
        // Lemurians are evenly spaced on a circle around the origin, the first straight ahead; 20
        // of them sit 18° apart.
        for (int i = 0; i < count; i++)
            Enemy(Quaternion.Euler(0f, 360f * i / count, 0f) * Vector3.forward * radius);
    }

    // Chaos Blast: Special held past 0.8 s, then the charge and the blast.
    static void ChaosBlast(CharacterBody shadow) => Press(b => shadow.inputBank.skill4.PushState(b), 1f, 5f);

    // Chaos Mode: Special tapped, then kept for the given time on a meter large enough to last it (10/s drain).
    static void ChaosModeFor(CharacterBody shadow, float seconds)
    {
        BoostLogic meter = shadow.GetComponent<BoostLogic>();
        // The meter and its maximum are set to 10 × seconds + 50 (250 for 20 s), so the drain
        // leaves 50 and the mode outlasts the run. A 0.1 s tap is followed by stepping to seconds
        // + 0.5.
        meter.maxBoostMeter = meter.boostMeter = 10f * seconds + 50f;
        Press(b => shadow.inputBank.skill4.PushState(b), 0.1f, seconds + 0.5f);
    }

    static void Kill(CharacterBody victim, CharacterBody attacker)
    {
        // Damage far above any health kills in one hit, with the attacker credited.
        victim.healthComponent.TakeDamage(new DamageInfo { damage = 1e7f, attacker = attacker.gameObject, position = victim.corePosition });
        EngineLoop.Step();
    }

    [Fact]
    public void EachAchievementIsGrantedByItsTriggerWithItsUnlockable()
    {
        UserProfile profile = Host.user.userProfile;
        CharacterBody shadow = Shadow();
        // Twenty enemies in blast reach grant Parry; the test that must fail below uses nineteen.
        Ring(20, 6f);
        ChaosBlast(shadow);
        Assert.True(Owns(profile, Parry, "ShadowSkills.Parry"));

        // A fresh Shadow so that the Chaos Mode run starts from a new body.
        UnityEngine.Object.Destroy(shadow.gameObject);
        shadow = Shadow();
        // 20 s of Chaos Mode grants Uninhibited.
        ChaosModeFor(shadow, 20f);
        Assert.True(shadow.HasBuff(Buffs.chaosModeBuff));
        Assert.True(Owns(profile, Uninhibited, "ShadowSkills.Uninhibited"));

        Kill(Enemy(new Vector3(0f, 0f, 20f), "FalseSonBossBody"), shadow);
        Assert.True(Owns(profile, FalseSonSkin, "Skins.Shadow.Alt2"));
        Kill(Enemy(new Vector3(0f, 0f, 20f), "SolusHeartBody_Offering"), shadow);
        Assert.True(Owns(profile, SolusSkin, "Skins.Shadow.Alt3"));

        // A won Hard run with Shadow grants the mastery skin.
        Run.Begin(DifficultyIndex.Hard);
        EngineLoop.Step();
        Run.instance.EndRun(true);
        Assert.True(Owns(profile, Mastery, "Skins.Shadow.Alt1"));
    }

    [Fact]
    public void RiskOfOptionsSettingsForceUnlocksAndLoginGrantsWhatIsOn()
    {
        // The checkbox options must be exactly these seven entries, in this order.
        Assert.Equal(new[] { Config.KeyPressHomingAttack(), Config.ForceUnlockParry(), Config.ForceUnlockMastery(), Config.ForceUnlockUninhibited(), Config.ForceUnlockFalseSonSkin(), Config.ForceUnlockSolusSkin(), Config.EnableLogs() },
            ModSettingsManager.options.OfType<CheckBoxOption>().Select(o => o.configEntry));
        UserProfile profile = Host.user.userProfile;
        foreach (var (setting, achievement, unlockable) in ForceUnlocks)
        {
            // Turning a setting on grants both items, and turning it off takes both away again.
            setting().Value = true;
            Assert.True(Owns(profile, achievement, unlockable));
            setting().Value = false;
            Assert.False(profile.HasAchievement(achievement) || profile.HasUnlockable(UnlockableCatalog.GetUnlockableDef(unlockable)));
        }

        // With every setting on, a newly logged-in user receives all of them at login.
        foreach (var f in ForceUnlocks) f.setting().Value = true;
        LocalUserManager.RemoveUser(Host.user);
        Host.user = LocalUserManager.AddUser();
        Assert.All(ForceUnlocks, f => Assert.True(Owns(Host.user.userProfile, f.achievement, f.unlockable)));
    }

    [Fact]
    public void LookingGlassGetsEnglishTextsForThirteenBuffs()
    {
        // A lookup that returns the token unchanged counts as untranslated, and a buff counts only
        // when both its name and description are translated.
        string[] described = BuffCatalog.allBuffDefs.Where(b => Language.english.GetLocalizedStringByToken("NAME_" + b.name) != "NAME_" + b.name
            && Language.english.GetLocalizedStringByToken("DESCRIPTION_" + b.name) != "DESCRIPTION_" + b.name).Select(b => b.name).ToArray();
        Assert.Equal(13, described.Length);
        Assert.Equal("Chaos Mode", Language.english.GetLocalizedStringByToken("NAME_" + Buffs.chaosModeBuff.name));
    }

    [Fact]
    public void LoadingScreenFixGetsTheFourFrameAnimation()
    {
        LoadingScreenFix.SpriteAnimation animation = Assert.Single(LoadingScreenFix.LoadingScreenFix.spriteAnimations);
        Assert.Equal(new[] { 1, 1, 1, 1 }, animation.framesPerSprite);
        Assert.Equal(8f, animation.frameRate);
        Assert.Equal(ShadowTheHedgehog.Modules.Assets.mainAssetBundle.LoadAssetWithSubAssets<Sprite>("SonicLoadingScreen"), animation.frames);
    }

    [Fact]
    public void CustomEmotesApiImportsShadowsArmature()
    {
        var armature = Assert.Single(EmotesAPI.CustomEmotesAPI.importedArmatures);
        Assert.Same(BodyCatalog.FindBodyPrefab("ShadowTheHedgehog"), armature.bodyPrefab);
        Assert.Same(ShadowTheHedgehog.Modules.Assets.mainAssetBundle.LoadAsset<GameObject>("SonicEmoteSupport.prefab"), armature.rigToAnimate);
        Assert.True(armature.hideMeshes);
    }

    [Fact]
    public void CharacterSelectDisplayPlaysItsEntranceSoundAndChaosControlFlash()
    {
        // Within 0.1 s the display must play its sound on itself and spawn the flash 2.9 units
        // above it. Destroying it must stop exactly one sound.
        GameObject display = UnityEngine.Object.Instantiate(SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab.name == "ShadowTheHedgehog").displayPrefab);
        int sounds = Util.playedSounds.Count;
        Steps(0.1f);
        Assert.Contains(Util.playedSounds.Skip(sounds), s => s.soundString == "Play_shadow_chaossnap" && s.gameObject == display);
        Assert.Contains(EffectManager.spawnedEffects, e => e && e.name.StartsWith(ShadowTheHedgehog.Modules.Assets.chaosControlEffect.name) && e.transform.position == display.transform.position + Vector3.up * 2.9f);
        int stops = AkSoundEngine.stoppedIds.Count;
        UnityEngine.Object.Destroy(display);
        EngineLoop.Step();
        Assert.Equal(stops + 1, AkSoundEngine.stoppedIds.Count);
    }

    [Fact]
    public void AchievementsIgnoreTriggersThatFallShortOrComeFromAnotherBody()
    {
        UserProfile profile = Host.user.userProfile;
        CharacterBody shadow = Shadow();
        // Nineteen enemies fall one short of the Parry trigger.
        Ring(19, 6f);
        ChaosBlast(shadow);
        Assert.False(profile.HasAchievement(Parry));

        // A second Shadow that is not the user's keeps Chaos Mode for 20 s without granting
        // Uninhibited.
        CharacterBody otherShadow = Enemy(new Vector3(0f, 0f, -30f), "ShadowTheHedgehog");
        ChaosModeFor(otherShadow, 20f);
        Assert.True(otherShadow.HasBuff(Buffs.chaosModeBuff));
        Assert.False(profile.HasAchievement(Uninhibited));

        // Killing a Lemurian is not the Solus kill.
        Kill(Enemy(new Vector3(0f, 0f, 20f)), shadow);
        Assert.False(profile.HasAchievement(SolusSkin));

        // A False Son killed by the user's Commando grants nothing.
        CharacterBody commando = Host.user.SpawnBody("CommandoBody", new Vector3(10f, 0f, 0f));
        EngineLoop.Step();
        Kill(Enemy(new Vector3(0f, 0f, 20f), "FalseSonBossBody"), commando);
        UnityEngine.Object.Destroy(commando.gameObject);
        Assert.False(profile.HasAchievement(FalseSonSkin));
    }

    [Fact]
    public void MasteryNeedsShadowAndAWinOrObliterationAtHardOrAbove()
    {
        UserProfile profile = Host.user.userProfile;
        Shadow();
        // A Normal win and a Hard loss are both not enough.
        foreach (var (difficulty, won, obliterated) in new[] { (DifficultyIndex.Normal, true, false), (DifficultyIndex.Hard, false, false) })
        {
            Run.Begin(difficulty);
            EngineLoop.Step();
            Run.instance.EndRun(won, obliterated);
            Assert.False(profile.HasAchievement(Mastery));
        }

        // A Hard win with Commando as the user's body does not count.
        CharacterBody commando = Host.user.SpawnBody("CommandoBody", new Vector3(10f, 0f, 0f));
        Run.Begin(DifficultyIndex.Hard);
        EngineLoop.Step();
        Run.instance.EndRun(true);
        UnityEngine.Object.Destroy(commando.gameObject);
        Assert.False(profile.HasAchievement(Mastery));

        // A Hard obliteration as Shadow grants mastery and its skin.
        Shadow();
        Run.Begin(DifficultyIndex.Hard);
        EngineLoop.Step();
        Run.instance.EndRun(false, true);
        Assert.True(Owns(profile, Mastery, "Skins.Shadow.Alt1"));
    }

    [Fact]
    public void ForceUnlockSettingsNeedALocalUserCloseNotificationsOnRevokeAndNeverGrantTwice()
    {
        LocalUser user = Host.user;
        UserProfile profile = user.userProfile;
        // With no local user, switching a setting on and off changes nothing in the removed
        // profile.
        LocalUserManager.RemoveUser(user);
        Config.ForceUnlockSolusSkin().Value = true;
        Config.ForceUnlockSolusSkin().Value = false;
        Assert.False(profile.HasAchievement(SolusSkin));

        Host.user = LocalUserManager.AddUser(profile);
        Shadow();
        // Save requests are counted from here; turning the setting on and then off must make
        // exactly one.
        int saves = profile.saveRequestCount;
        Config.ForceUnlockFalseSonSkin().Value = true;
        // Turning the setting on opens a notification panel for it, and turning it off closes
        // every panel after one step.
        Assert.Contains(AchievementNotificationPanelDefs(), id => id == FalseSonSkin);
        Config.ForceUnlockFalseSonSkin().Value = false;
        EngineLoop.Step();
        Assert.Empty(AchievementNotificationPanelDefs());
        Assert.Equal(saves + 1, profile.saveRequestCount);

        // Parry is turned on and then the user logs in again; the login grant must not add Parry a
        // second time.
        Config.ForceUnlockParry().Value = true;
        LocalUserManager.RemoveUser(Host.user);
        Host.user = LocalUserManager.AddUser(profile);
        Assert.Single(profile.achievementsList, Parry);
    }

    /// <summary>
    /// Identifiers of the notification panels that are open now.
    /// </summary>
    static string[] AchievementNotificationPanelDefs() => RoR2.UI.AchievementNotificationPanel.instancesList.Select(p => p.achievementDef.identifier).ToArray();
}
