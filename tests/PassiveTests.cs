// Jobs 13, 14, 15 and 16: the stat hook, the boost refills, Shadow's death and his footsteps, through the hooks the game runs.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HedgehogUtils.Boost;
using RoR2;
using ShadowTheHedgehog.SkillStates;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test drives the game one fixed step at a time through EngineLoop.Step and reads the
/// results straight off the bodies and components involved.
/// </summary>
public class PassiveTests : Game
{
    /// <summary>
    /// Calls `each` before every step, so a held input or a per-step check is applied on each frame
    /// of the span.
    /// </summary>
    static void Hold(float seconds, Action each)
    {
        // The step count is ceil(seconds / fixedDeltaTime). With a 0.02 s step, Hold(0.1f) runs 5
        // steps and Hold(0.02f) runs one; any positive span runs at least one step, and zero runs
        // none.
        for (int i = 0; i < Mathf.CeilToInt(seconds / Time.fixedDeltaTime); i++)
        {
            each();
            EngineLoop.Step();
        }
    }

    // An enemy's hit on the victim, as the enemy's own attacks deal it.
    static void Blast(CharacterBody attacker, CharacterBody victim, float damage) =>
        new BlastAttack { attacker = attacker.gameObject, teamIndex = attacker.teamComponent.teamIndex, position = victim.corePosition, radius = 1f, baseDamage = damage, falloffModel = BlastAttack.FalloffModel.None }.Fire();

    /// <summary>
    /// The armour column is an additive offset, while the other four are multipliers on the
    /// unbuffed value. Each expected figure is the total for the listed stack count, not a
    /// per-stack amount.
    /// </summary>
    [Fact]
    public void EachModBuffChangesStatsThroughTheStatHook()
    {
        // These baseline stats are read before any buff is applied, and every case is measured
        // against them.
        CharacterBody shadow = Shadow();
        (float damage, float armor, float move, float attack, float health) plain = (shadow.damage, shadow.armor, shadow.moveSpeed, shadow.attackSpeed, shadow.maxHealth);
        var cases = new (string buff, int stacks, float damage, float armor, float move, float attack, float health)[]
        {
            ("bdSuperShadowBoost", 1, 1f, 50f, 2f, 1f, 1f),
            ("bdShadowBallArmor", 1, 1f, 100f, 1f, 1f, 1f),
            ("bdShadowShadowBoomDebuff", 2, 1f, -10f, 1f, 1f, 1f),
            ("bdShadowChaosMode", 1, 1.15f, 10f, 1.15f, 1.15f, 1f),
            ("bdShadowTimeStop", 1, 1f, 0f, 0.1f, 0.1f, 1f),
            ("bdShadowChaosSpearDebuff", 3, 1f, -15f, 1f, 1f, 1f),
            ("bdShadowGunHaste", 4, 1f, 0f, 1f, 1.1f, 1f),
            ("bdShadowGunShred", 3, 1f, -6f, 1f, 1f, 1f),
            ("bdShadowCrossSlashDebuff", 2, 1f, -20f, 1f, 1f, 1f),
        };
        foreach (var c in cases)
        {
            shadow.SetBuffCount(Buff(c.buff), c.stacks);
            // Stats are only seen to change after a step has passed.
            EngineLoop.Step();
            // The buff name is part of both tuples, so a failing case names its buff. Values are
            // rounded to 3 places so float noise does not fail a match; for example, chaos mode
            // expects damage of plain.damage × 1.15.
            Assert.Equal((c.buff, Round(plain.damage * c.damage), Round(plain.armor + c.armor), Round(plain.move * c.move), Round(plain.attack * c.attack), Round(plain.health * c.health)),
                (c.buff, Round(shadow.damage), Round(shadow.armor), Round(shadow.moveSpeed), Round(shadow.attackSpeed), Round(shadow.maxHealth)));
            // Clearing the buff and stepping restores the baseline, so the cases do not add up
            // across the loop.
            shadow.SetBuffCount(Buff(c.buff), 0);
            EngineLoop.Step();
        }
    }

    // One step with `press` held: the meter gained beyond its regeneration.
    static float Refund(BoostLogic boost, Action press)
    {
        float meter = boost.boostMeter;
        press();
        EngineLoop.Step();
        // The meter's ordinary regeneration for one step is taken off so only the bonus remains.
        // For example, with a regen of 10 and a 0.02 s step, a rise of 8.2 yields a refund of 8.
        return boost.boostMeter - meter - boost.boostRegen * Time.fixedDeltaTime;
    }

    // Holds `press` until `done`; the refund of the step where it came true.
    static float RefundWhen(BoostLogic boost, Action press, Func<bool> done)
    {
        // Gains from the steps before `done` holds are thrown away. Because `done` is checked
        // after the step, the returned refund is the one from the step that caused it; after 300
        // steps the method throws.
        for (int i = 0; i < 300; i++)
        {
            float refund = Refund(boost, press);
            if (done()) return refund;
        }
        throw new Exception("never happened");
    }

    /// <summary>
    /// Twelve calls against a cap of 10 show that the extra stacks are dropped.
    /// </summary>
    [Fact]
    public void StackedDebuffsRefreshTogetherAndStopAtTheirCap()
    {
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 5f));
        BuffDef shred = Buff("bdShadowGunShred");
        for (int i = 0; i < 12; i++)
        {
            ShadowTheHedgehog.Modules.Buffs.AddStackRefreshAll(enemy, shred, 6f, 10);
            // The last refresh happens in the final pass, so 0.5 s of the 6 s duration has already
            // passed when the loop ends.
            Steps(0.5f);
        }
        // Every stack was reset by the last call, so all ten last 6 s from it and expire together.
        Assert.Equal(10, enemy.GetBuffCount(shred));
        // At 5.8 s after that refresh all ten stacks are still present, and by 6.1 s they are all
        // gone.
        Steps(5.3f);
        Assert.Equal(10, enemy.GetBuffCount(shred));
        Steps(0.3f);
        Assert.Equal(0, enemy.GetBuffCount(shred));
    }

    [Fact]
    public void HitsHurtAndKillsRefillTheBoostMeter()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 3f));
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        // A known starting level lets each gain show up as a plain difference.
        boost.boostMeter = 50f;
        float health = enemy.healthComponent.health;
        // Only the first two pushes are true, so the secondary is tapped and then released.
        int step = 0;
        float proc = 1f;
        // Holds the proc coefficient of the most recent server damage. It is unhooked right after
        // the spear lands, so later hits cannot overwrite it.
        Action<DamageReport> record = report => proc = report.damageInfo.procCoefficient;
        GlobalEventManager.onServerDamageDealt += record;
        float spearRefund = RefundWhen(boost, () => shadow.inputBank.skill2.PushState(step++ < 2), () => enemy.healthComponent.health < health);
        GlobalEventManager.onServerDamageDealt -= record;
        // The spear's coefficient lies strictly inside (0, 1), and the refund has to match it. A
        // hit refills by its proc coefficient, not by a fixed amount.
        Assert.InRange(proc, 0.1f, 0.9f);
        Assert.Equal(proc, spearRefund, 3);
        // Damage taken refills 0.25 × damage / max health × 100; with 110 max health, 22 damage
        // gives 5. Because `done` is true at once, the first step is measured.
        Assert.Equal(0.25f * 22f / shadow.maxHealth * 100f, RefundWhen(boost, () => Blast(enemy, shadow, 22f), () => true), 3);
        // At 10 health one primary hit kills, and the expected 8 is written as the hit's 1 plus
        // the kill's 7.
        enemy.healthComponent.health = 10f;
        Assert.Equal(1f + 7f, RefundWhen(boost, () => shadow.inputBank.skill1.PushState(true), () => !enemy.healthComponent.alive), 3);
    }

    [Fact]
    public void NoRefillForSelfDamageProcChainedHitsOrKillsDuringChaosBlast()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 3f));
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        boost.boostMeter = 50f;
        float health = shadow.healthComponent.health;
        // The attacker is Shadow himself, so this is self-damage and must add nothing.
        Assert.Equal(0f, Refund(boost, () => shadow.healthComponent.TakeDamage(new DamageInfo { attacker = shadow.gameObject, damage = 22f, procCoefficient = 1f })), 3);
        // Confirms the hit really landed, so the zero refund above is not just an empty step.
        Assert.True(shadow.healthComponent.health < health);
        // An item's proc off a primary hit carries the proc chain.
        Assert.Equal(0f, Refund(boost, () => enemy.healthComponent.TakeDamage(new DamageInfo { attacker = shadow.gameObject, damage = 5f, procCoefficient = 1f, damageType = DamageTypeCombo.GenericPrimary, procChainMask = new ProcChainMask { mask = 1u } })), 3);

        // The meter is filled and the enemy left at 1 health so that the held special's blast
        // kills it.
        boost.boostMeter = 100f;
        enemy.healthComponent.health = 1f;
        int step = 0;
        // The special is held for the first 60 steps. A range of −1 to 0 allows the meter to drop
        // on the killing step but not to gain.
        Assert.InRange(RefundWhen(boost, () => shadow.inputBank.skill4.PushState(step++ < 60), () => !enemy.healthComponent.alive), -1f, 0f);
        // Shows the kill happened while the Chaos Blast buff was active, which is what makes the
        // zero gain meaningful.
        Assert.True(shadow.HasBuff(Buff("bdShadowChaosBlast")));
    }

    [Fact]
    public void UninhibitedRegainsStrainPerHitAndKill()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 3f));
        shadow.AddBuff(Buff("bdShadowUninhibited"));
        // Waits 1.5 s so strain stacks build up, since only an existing stack count can visibly
        // drop.
        Steps(1.5f);
        BuffDef strain = Buff("bdShadowUninhibitedDrain");
        enemy.healthComponent.health = 10f;
        int before = 0;
        // `before` is read before each step, so when the loop ends it holds the count from just
        // before the killing step.
        for (int i = 0; i < 120 && enemy.healthComponent.alive; i++)
        {
            before = shadow.GetBuffCount(strain);
            shadow.inputBank.skill1.PushState(true);
            EngineLoop.Step();
        }
        EngineLoop.Step();
        Assert.False(enemy.healthComponent.alive);
        // A hit regains 0.5% and a plain kill 2% of max health, 10 strain stacks a percent, less one step's drain.
        Assert.InRange(before - shadow.GetBuffCount(strain), 24, 25);
    }

    [Fact]
    public void AtZeroHealthShadowEntersShadowDeathWithTheGunIdledAndFallsFirstWhenAirborne()
    {
        UnlockableDef guns = UnlockableCatalog.GetUnlockableDef("ShadowSkills.Parry");
        // The unlock is granted for this test and taken back in `finally` only if the profile did
        // not own it beforehand.
        bool owned = Host.user.userProfile.HasUnlockable(guns);
        Host.user.userProfile.GrantUnlockable(guns);
        try
        {
            CharacterBody shadow = Shadow("GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_NAME");
            CharacterBody enemy = Enemy(new Vector3(0f, 0f, 20f));
            // Holding the secondary for 0.1 s draws a gun, which takes the ShadowGun machine out
            // of Idle.
            Hold(0.1f, () => shadow.inputBank.skill2.PushState(true));
            Assert.IsNotType<Idle>(BodyState(shadow, "ShadowGun"));
            Blast(enemy, shadow, 1000f);
            EngineLoop.Step();
            Assert.IsType<ShadowDeath>(BodyState(shadow));
            // Dying sends the gun machine back to Idle within the same step that starts
            // ShadowDeath.
            Assert.IsType<Idle>(BodyState(shadow, "ShadowGun"));
        }
        finally
        {
            if (!owned) Host.user.userProfile.RevokeUnlockable(guns);
        }

        CharacterBody airborne = Shadow();
        CharacterBody attacker = Enemy(new Vector3(0f, 0f, 20f));
        // A forward move input and a single jump step put him in the air. The 0.3 s release lets
        // him rise before the lethal blast hits.
        airborne.inputBank.moveVector = Vector3.forward;
        Hold(0.02f, () => airborne.inputBank.jump.PushState(true));
        Hold(0.3f, () => airborne.inputBank.jump.PushState(false));
        Blast(attacker, airborne, 1000f);
        EngineLoop.Step();
        Assert.IsType<ShadowDeath>(BodyState(airborne));
        float landTime = 0f, goneTime = 0f;
        var velocities = new List<Vector3>();
        Hold(6f, () =>
        {
            // `!airborne` becomes true once Unity has destroyed the body; the first frame that
            // happens is recorded as goneTime.
            if (!airborne) { if (goneTime == 0f) goneTime = Time.fixedTime; return; }
            if (landTime == 0f && airborne.characterMotor.isGrounded) landTime = Time.fixedTime;
            // Velocity is sampled only while falling, before the first grounded frame.
            if (landTime == 0f) velocities.Add(airborne.characterMotor.velocity);
        });
        Assert.True(velocities.Count > 10);
        // Even with forward input still set, the fall is straight down, with no x or z speed.
        Assert.All(velocities, v => Assert.Equal((0f, 0f), (v.x, v.z)));
        // The body is removed about 4 s after it lands.
        Assert.InRange(goneTime - landTime, 3.9f, 4.1f);
    }

    [Fact]
    public void ALeftToeFootstepOnShadowPlaysAtTheRightToeWithItsSound()
    {
        CharacterBody shadow = Shadow();
        FootstepHandler feet = shadow.modelLocator.modelTransform.GetComponent<FootstepHandler>();
        // Sounds played before this point are skipped, so the check sees only the footstep's own
        // sound.
        int sounds = Util.playedSounds.Count;
        // The model's animation event, as the game's animator sends it.
        feet.Footstep("ToeL", null);
        // Shadow's handler swaps the toe, so a left-toe event is recorded as the right toe.
        Assert.Equal("ToeR", feet.lastFootstepChildName);
        Assert.Contains(Util.playedSounds.Skip(sounds), sound => sound.Item1 == feet.baseFootstepString && sound.Item2 == shadow.gameObject);
    }

    /// <summary>
    /// Rounds to three decimal places for the stat comparisons.
    /// </summary>
    static float Round(float value) => (float)Math.Round(value, 3);
}
