// Jobs 5 (Locked and Loaded), 11 (super form) and 12 (Thunderous Boost), then the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using AncientScepter;
using HedgehogUtils.Forms;
using HedgehogUtils.Forms.SuperForm;
using R2API.Networking;
using RoR2;
using RoR2.Skills;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates a fresh instance for each test, so every test starts with an empty damage log that
/// the constructor's hook fills and Dispose unhooks.
/// </summary>
public class SuperAndGunTests : Game
{
    /// <summary>
    /// Passed to Shadow to pick this secondary; it resolves only when the skill is unlocked or
    /// force-unlocked.
    /// </summary>
    const string LockedAndLoaded = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_NAME";
    const string Prefix = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_";
    /// <summary>
    /// Each server damage event is stored as victim, inflictor name and amount dealt.
    /// </summary>
    readonly List<(CharacterBody victim, string inflictor, float dealt)> damage = new List<(CharacterBody, string, float)>();

    public SuperAndGunTests() => GlobalEventManager.onServerDamageDealt += Record;

    /// <summary>
    /// A missing inflictor is stored as an empty name, and DamageTo's default empty prefix matches
    /// it too.
    /// </summary>
    void Record(DamageReport report) => damage.Add((report.victimBody, report.damageInfo.inflictor ? report.damageInfo.inflictor.name : "", report.damageDealt));

    public override void Dispose()
    {
        GlobalEventManager.onServerDamageDealt -= Record;
        base.Dispose();
    }

    /// <summary>
    /// Reports the type name of the current state on the named state machine.
    /// </summary>
    static string State(CharacterBody body, string machine) => EntityStateMachine.FindByCustomName(body.gameObject, machine).state.GetType().Name;

    /// <summary>
    /// Taking the button by ref lets PushState act on the input bank's own field rather than on a
    /// copy. The last step makes the release take effect.
    /// </summary>
    static void Press(ref InputBankTest.ButtonState button, float seconds)
    {
        button.PushState(true);
        Steps(seconds);
        button.PushState(false);
        EngineLoop.Step();
    }

    static void UnlockGuns() => Host.user.userProfile.AddAchievement("GALDERIOSHADOWPARRYUNLOCKABLE", false);

    /// <summary>
    /// An empty prefix matches every inflictor, so the default sums all damage dealt to the victim.
    /// </summary>
    float DamageTo(CharacterBody victim, string inflictorName = "") => damage.Where(d => d.victim == victim && d.inflictor.StartsWith(inflictorName)).Sum(d => d.dealt);

    [Fact]
    public void LockedAndLoadedDrawsGunsThatHitCountDownOnTheHudAndDiscard()
    {
        UnlockGuns();
        CharacterBody shadow = Shadow(LockedAndLoaded);
        Assert.Equal(Prefix + "SECONDARY_LOCKED_AND_LOADED_NAME", shadow.skillLocator.secondary.skillDef.skillName);
        ShadowGunController guns = shadow.GetComponent<ShadowGunController>();
        RoR2.UI.SkillIcon icon = Host.user.hud.skillIcons[1];
        var seen = new HashSet<int>();
        // Draws continue until all five guns have been seen, with a limit of 30 draws.
        for (int draw = 0; draw < 30 && seen.Count < 5; draw++)
        {
            CharacterBody enemy = Enemy(new Vector3(0, 0, 10), "BeetleBody");
            // NextGun is read before the press; the drawn gun must be that one with a full
            // magazine.
            int gun = guns.NextGun, magazine = Guns.all[gun].magazine;
            int messages = NetworkingAPI.received.OfType<ShadowGunShotMessage>().Count();
            shadow.inputBank.skill2.PushState(true);
            Steps(0.03f);
            Assert.Equal((gun, magazine), (guns.heldGun, guns.ammo));
            var shown = new List<int>();
            for (int step = 0; step < 600 && guns.heldGun >= 0; step++)
            {
                shown.Add(guns.ammo);
                // The HUD's secondary icon shows the rounds left in the gun's colour for as long
                // as a gun is held.
                Assert.Equal(guns.ammo.ToString(), icon.cooldownText.text);
                Assert.Equal(new Color(1f, 0.82f, 0.3f), icon.cooldownText.color);
                // Automatic guns are held down, while the others alternate release and press on
                // odd steps so every shot gets a fresh press.
                shadow.inputBank.skill2.PushState(Guns.all[gun].automatic || step % 2 == 1);
                EngineLoop.Step();
            }
            shadow.inputBank.skill2.PushState(false);
            // The distinct rounds seen run from the magazine size down to 0, for example 3, 2, 1,
            // 0.
            Assert.Equal(Enumerable.Range(0, magazine + 1).Reverse(), shown.Distinct());
            // A value of −1 in both fields means no gun is held.
            Assert.Equal((-1, -1), (guns.heldGun, guns.ammo));
            // Exactly one shot message is received per round fired.
            Assert.Equal(magazine, NetworkingAPI.received.OfType<ShadowGunShotMessage>().Count() - messages);
            float dealt = DamageTo(enemy);
            // Each gun is identified by its own effect: damage, a haste buff on Shadow, shred on
            // the target, rocket damage, or sniper damage.
            switch (gun)
            {
                case Guns.Pistol: Assert.True(dealt >= 16.8f * 5, "pistol " + dealt); break;
                case Guns.Shotgun: Assert.True(shadow.GetBuffCount(Buff("bdShadowGunHaste")) > 0 && shadow.attackSpeed > 1f); break;
                case Guns.Rifle: Assert.True(enemy.GetBuffCount(Buff("bdShadowGunShred")) > 0 && enemy.armor < 0f); break;
                case Guns.Bazooka: Assert.True(DamageTo(enemy, "ShadowBazookaRocket") >= 100f, "bazooka " + dealt); break;
                case Guns.Sniper: Assert.True(dealt >= 3 * 51.6f - 0.1f, "sniper " + dealt); break;
            }
            seen.Add(gun);
            Object.Destroy(enemy.gameObject);
            // Waits 8.5 s before the next draw; the idle-discard test uses the same wait before
            // its first draw.
            Steps(8.5f);
        }
        Assert.Equal(5, seen.Count);
        // Once the gun is discarded, the icon no longer uses the gun colour.
        Assert.False(icon.cooldownText.color == new Color(1f, 0.82f, 0.3f));
    }

    [Fact]
    public void SuperFormSwapsInTheSuperSkills()
    {
        CharacterBody shadow = Shadow();
        // The two beetles sit at 12 m and 45 m, on either side of the time stop's 40 m reach.
        CharacterBody near = Enemy(new Vector3(0, 0, 12), "BeetleBody"), far = Enemy(new Vector3(0, 0, 45), "BeetleBody");
        shadow.GetComponent<FormComponent>().SetForm(SuperFormDef.superFormDef);
        // One step is needed for the form change to swap the skills.
        EngineLoop.Step();
        SkillLocator skills = shadow.skillLocator;
        Assert.Equal(new[] { "SUPER_PRIMARY_MELEE_NAME", "SUPER_SECONDARY_SHADOW_BOOM_NAME", "SUPER_UTILITY_BOOST_NAME", "SUPER_SPECIAL_GRAND_SLAM_NAME" }.Select(n => Prefix + n),
            new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillDef.skillName));

        // Special tapped: time stops for enemies within 40 m for 5 s.
        Press(ref shadow.inputBank.skill4, 0.1f);
        // A 0.1 s press counts as a tap, which selects the time stop rather than the blast.
        Steps(0.1f);
        Assert.Equal("SuperChaosControlTimeStop", State(shadow, "Body"));
        Assert.True(near.HasBuff(Buff("bdShadowTimeStop")) && !far.HasBuff(Buff("bdShadowTimeStop")));
        Assert.Equal("StunState", State(near, "Body"));
        Steps(5.1f);
        Assert.False(near.HasBuff(Buff("bdShadowTimeStop")));

        // Special held: the Super Chaos Blast.
        Steps(8f);
        // A 1 s hold on the same button starts ChaosBlast instead; 8 s of waiting comes first.
        Press(ref shadow.inputBank.skill4, 1f);
        Assert.Equal("ChaosBlast", State(shadow, "Body"));
        Steps(4.5f);
        Assert.True(DamageTo(near) > 0f);

        // The super primary throws its punch and kick projectiles with each hit.
        CharacterBody target = Enemy(new Vector3(0, 0, 2.5f), "SolusHeartBody");
        Press(ref shadow.inputBank.skill1, 1.5f);
        // The inflictor prefix separates the punch and kick projectiles from plain melee damage.
        Assert.True(DamageTo(target, "SuperShadowMelee") > 0f);
        Steps(1f);

        // Super Boost: the blink and the boost cost neither meter nor stock, +100% speed.
        var meter = shadow.GetComponent<HedgehogUtils.Boost.BoostLogic>();
        float before = meter.boostMeter;
        shadow.inputBank.moveVector = Vector3.right;
        // Moving right, the blink has to carry him at least 35 m along x within 0.25 s.
        Vector3 start = shadow.transform.position;
        shadow.inputBank.skill3.PushState(true);
        Steps(0.25f);
        Assert.True(shadow.transform.position.x - start.x >= 35f);
        Steps(1f);
        Assert.True(shadow.HasBuff(Buff("bdSuperShadowBoost")));
        Assert.Equal(7f * 2f * 1.45f, shadow.moveSpeed, 2);
        // The meter is unchanged and the utility still has its one stock.
        Assert.Equal((before, 1), (meter.boostMeter, skills.utility.stock));
    }

    [Fact]
    public void SuperFormTurnsLockedAndLoadedIntoTheChaosArsenal()
    {
        UnlockGuns();
        CharacterBody shadow = Shadow(LockedAndLoaded);
        CharacterBody target = Enemy(new Vector3(0, 0, 20), "SolusHeartBody");
        shadow.GetComponent<FormComponent>().SetForm(SuperFormDef.superFormDef);
        EngineLoop.Step();
        // The skill name stays the same in super form, and only its behaviour changes.
        Assert.Equal(Prefix + "SECONDARY_LOCKED_AND_LOADED_NAME", shadow.skillLocator.secondary.skillDef.skillName);
        Press(ref shadow.inputBank.skill2, 0.05f);
        Steps(2.8f);
        Assert.Equal("LockedAndLoaded", State(shadow, "ShadowGun"));
        // During the gun phase the target takes damage, but none of it comes from arsenal missiles
        // yet.
        Assert.True(DamageTo(target) > 0f);
        Assert.Equal(0f, DamageTo(target, "ShadowArsenalMissile"));
        Steps(0.5f);
        Assert.Equal("LockedAndLoaded", State(shadow, "ShadowGun"));
        Steps(0.15f);
        // The gun state ends between 3.3 and 3.45 s after the press.
        Assert.Equal("Idle", State(shadow, "ShadowGun"));
        Steps(1f);
        // The missiles land after the state ends, dealing at least 240 in total.
        Assert.True(DamageTo(target, "ShadowArsenalMissile") >= 20f * 12f);
    }

    [Fact]
    public void ThunderousBoostRamsAndLaunchesEnemiesWhileTheScepterIsHeld()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0, 0, 10), "BeetleBody");
        AncientScepterItem.instance.SetHeld(shadow, true);
        // One step with the scepter held swaps the utility to the scepter boost.
        EngineLoop.Step();
        Assert.Equal(Prefix + "SCEPTER_UTILITY_BOOST_NAME", shadow.skillLocator.utility.skillDef.skillName);
        shadow.inputBank.moveVector = Vector3.forward;
        shadow.inputBank.skill3.PushState(true);
        Steps(1f);
        Assert.Equal(9f * 12f, DamageTo(enemy), 1);
        // Rammed enemies get the launched buff and an upward velocity.
        Assert.True(enemy.HasBuff(HedgehogUtils.Buffs.launchedBuff) && enemy.characterMotor.velocity.y > 0f);

        shadow.GetComponent<FormComponent>().SetForm(SuperFormDef.superFormDef);
        Steps(0.1f);
        // With both the scepter and super form active, the super scepter variant replaces the
        // plain one.
        Assert.Equal(Prefix + "SUPER_SCEPTER_UTILITY_BOOST_NAME", shadow.skillLocator.utility.skillDef.skillName);
    }

    [Fact]
    public void LockedAndLoadedCanBeChosenOnlyOnceUnlocked()
    {
        UserProfile profile = Host.user.userProfile;
        // Removing both the achievement and the unlockable leaves the skill locked, so asking for
        // it gives Shadow Boom instead.
        profile.RevokeAchievement("GALDERIOSHADOWPARRYUNLOCKABLE");
        profile.RevokeUnlockable(UnlockableCatalog.GetUnlockableDef("ShadowSkills.Parry"));
        Assert.Equal(Prefix + "SECONDARY_SHADOW_BOOM_NAME", Shadow(LockedAndLoaded).skillLocator.secondary.skillDef.skillName);

        // The config override unlocks the skill without the achievement. It is reset in `finally`
        // so other tests do not inherit it.
        Config.ForceUnlockParry().Value = true;
        try { Assert.Equal(Prefix + "SECONDARY_LOCKED_AND_LOADED_NAME", Shadow(LockedAndLoaded).skillLocator.secondary.skillDef.skillName); }
        finally { Config.ForceUnlockParry().Value = false; }
    }

    [Fact]
    public void AnIdleGunIsDiscardedAfterTenSecondsAndRedrawingWaitsASecond()
    {
        UnlockGuns();
        CharacterBody shadow = Shadow(LockedAndLoaded);
        GenericSkill secondary = shadow.skillLocator.secondary;
        ShadowGunController guns = shadow.GetComponent<ShadowGunController>();
        // One bonus stock means a draw leaves one stock, so the later stock checks show whether a
        // redraw happened.
        secondary.bonusStockFromBody = 1;
        Steps(8.5f);
        Press(ref shadow.inputBank.skill2, 0.05f);
        int drawn = guns.heldGun, magazine = guns.ammo;
        Steps(9.8f);
        // After 9.8 s unused, the gun and its full magazine are still held.
        Assert.Equal((drawn, magazine), (guns.heldGun, guns.ammo));
        Steps(0.3f);
        // By 10.1 s the gun is discarded, and the remaining stock is left unspent.
        Assert.Equal((-1, -1, 1), (guns.heldGun, guns.ammo, secondary.stock));

        Press(ref shadow.inputBank.skill2, 0.05f);
        Steps(0.3f);
        // A press just after the discard draws nothing, and the stock stays at 1.
        Assert.Equal((-1, 1), (guns.heldGun, secondary.stock));
        Steps(0.6f);
        // About 1.2 s after the discard, a press draws again and spends the stock.
        Press(ref shadow.inputBank.skill2, 0.05f);
        Assert.True(guns.heldGun >= 0);
        Assert.Equal(0, secondary.stock);
    }

    [Fact]
    public void OtherSkillsAreRefusedWhileAGunIsFiring()
    {
        UnlockGuns();
        CharacterBody shadow = Shadow(LockedAndLoaded);
        ShadowGunController guns = shadow.GetComponent<ShadowGunController>();
        Press(ref shadow.inputBank.skill2, 0.05f);
        Steps(0.3f);
        int magazine = guns.ammo;
        shadow.inputBank.skill2.PushState(true);
        EngineLoop.Step();
        shadow.inputBank.skill2.PushState(false);
        // The primary is pressed while that shot is still locking the body.
        shadow.inputBank.skill1.PushState(true);
        EngineLoop.Step();
        Assert.Equal(magazine - 1, guns.ammo);
        // The lock lasts the longer of 0.3 s and the gun's fire interval; an interval of 0.5 gives
        // 0.5, and 0.1 gives 0.3.
        float locked = Mathf.Max(0.3f, Guns.all[guns.heldGun].fireInterval);
        Steps(locked - 0.05f);
        // Just before the lock ends, the body stays in its base state and the primary stock is
        // unspent.
        Assert.Equal(("SonicEntityState", 1), (State(shadow, "Body"), shadow.skillLocator.primary.stock));
        Steps(0.1f);
        // Because the primary is still held, the melee starts once the lock lifts.
        Assert.Equal("SonicMelee", State(shadow, "Body"));
    }

    [Fact]
    public void LeavingTheSuperFormRestoresTheNormalSkills()
    {
        CharacterBody shadow = Shadow();
        SkillLocator skills = shadow.skillLocator;
        // The normal skill defs are captured before the form change so they can be compared by
        // reference afterwards.
        SkillDef[] normal = { skills.primary.skillDef, skills.secondary.skillDef, skills.utility.skillDef, skills.special.skillDef };
        FormComponent form = shadow.GetComponent<FormComponent>();
        form.SetForm(SuperFormDef.superFormDef);
        EngineLoop.Step();
        // Setting a null form leaves super form.
        form.SetForm(null);
        EngineLoop.Step();
        Assert.Equal(normal, new[] { skills.primary.skillDef, skills.secondary.skillDef, skills.utility.skillDef, skills.special.skillDef });
        shadow.inputBank.moveVector = Vector3.forward;
        shadow.inputBank.skill3.PushState(true);
        Steps(0.5f);
        Assert.Equal("NewBoost", State(shadow, "Body"));
        // The boost after leaving uses the normal boost buff, not the super one.
        Assert.True(shadow.HasBuff(Buff("bdShadowBoost")) && !shadow.HasBuff(Buff("bdSuperShadowBoost")));
    }

    [Fact]
    public void TimeStopSlowsEveryEnemyButStunsOnlyStunnableOnes()
    {
        CharacterBody shadow = Shadow();
        CharacterBody stunnable = Enemy(new Vector3(5, 0, 5), "BeetleBody"), unstunnable = Enemy(new Vector3(-5, 0, 5), "SolusHeartBody");
        // The baseline speed is read before any time stop is applied.
        float speed = unstunnable.moveSpeed;
        shadow.GetComponent<FormComponent>().SetForm(SuperFormDef.superFormDef);
        EngineLoop.Step();
        Press(ref shadow.inputBank.skill4, 0.1f);
        Steps(0.2f);
        Assert.True(stunnable.HasBuff(Buff("bdShadowTimeStop")) && unstunnable.HasBuff(Buff("bdShadowTimeStop")));
        // Both bodies get the buff, but only the beetle is stunned; the other stays in its main
        // state.
        Assert.Equal(("StunState", "GenericCharacterMain"), (State(stunnable, "Body"), State(unstunnable, "Body")));
        // The unstunnable body is slowed to a tenth of its speed by an added TimeStopFreezer
        // component, and both are undone after 5 s.
        Assert.Equal(speed / 10f, unstunnable.moveSpeed, 3);
        Assert.NotNull(unstunnable.GetComponent<TimeStopFreezer>());
        Steps(5f);
        Assert.Equal(speed, unstunnable.moveSpeed, 3);
        Assert.Null(unstunnable.GetComponent<TimeStopFreezer>());
    }

    [Fact]
    public void ThunderousBoostHitsHarderWithSpeedFollowsTheFormAndLeavesWithTheScepter()
    {
        CharacterBody shadow = Shadow();
        GenericSkill utility = shadow.skillLocator.utility;
        SkillDef boost = utility.skillDef;
        // A raised base speed makes the damage scaling visible.
        shadow.baseMoveSpeed = 14f;
        CharacterBody enemy = Enemy(new Vector3(0, 0, 10), "BeetleBody");
        AncientScepterItem.instance.SetHeld(shadow, true);
        shadow.inputBank.moveVector = Vector3.forward;
        shadow.inputBank.skill3.PushState(true);
        Steps(0.6f);
        // Ram damage is 9 × 12 × moveSpeed / 24, so a moveSpeed of 24 gives 108 and 36 gives 162.
        Assert.Equal(9f * 12f * shadow.moveSpeed / 24f, DamageTo(enemy), 1);
        shadow.inputBank.skill3.PushState(false);
        Steps(1f);

        FormComponent form = shadow.GetComponent<FormComponent>();
        form.SetForm(SuperFormDef.superFormDef);
        Steps(0.1f);
        Assert.Equal(Prefix + "SUPER_SCEPTER_UTILITY_BOOST_NAME", utility.skillDef.skillName);
        // Leaving super form while still holding the scepter goes back to the plain scepter boost.
        form.SetForm(null);
        Steps(0.1f);
        Assert.Equal(Prefix + "SCEPTER_UTILITY_BOOST_NAME", utility.skillDef.skillName);
        AncientScepterItem.instance.SetHeld(shadow, false);
        Steps(0.1f);
        // Dropping the scepter restores the very same SkillDef object that was there at the start.
        Assert.Same(boost, utility.skillDef);
    }
}
