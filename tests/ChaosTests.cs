// Jobs 8-10: Chaos Mode, Chaos Blast and Uninhibited, driven by Special on Shadow's InputBankTest,
// and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HedgehogUtils.Boost;
using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.SkillStates;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChaosTests : Game
{
    /// <summary>
    /// Special skill token passed to Shadow() so the spawned body gets the Uninhibited variant;
    /// ShadowReadyForUninhibited asserts that the loadout took it.
    /// </summary>
    const string uninhibitedSkill = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_UNINHIBITED_NAME";
    /// <summary>
    /// Looked up from the catalog on each access. It is granted before spawning in
    /// ShadowReadyForUninhibited, because a locked variant can only be chosen once owned, and
    /// revoked in Dispose.
    /// </summary>
    static UnlockableDef uninhibitedUnlockable => UnlockableCatalog.GetUnlockableDef("ShadowSkills.Uninhibited");
    /// <summary>
    /// Buff properties resolve by catalog name on every read; strain is the stacking buff whose
    /// count the Uninhibited tests measure.
    /// </summary>
    static BuffDef chaosMode => Buff("bdShadowChaosMode");
    static BuffDef uninhibited => Buff("bdShadowUninhibited");
    static BuffDef strain => Buff("bdShadowUninhibitedDrain");

    public override void Dispose()
    {
        // Host.user is shared with the other test classes, so the grant is taken back before the
        // base class destroys this test's bodies. Without this, later tests would start with
        // Uninhibited already unlocked.
        Host.user.userProfile.RevokeUnlockable(uninhibitedUnlockable);
        base.Dispose();
    }

    // Special held (or left up) every step for the given time.
    static void Special(CharacterBody body, float seconds, bool down = true)
    {
        // The test counts 60 steps a second and rounds up, so 0.1 s gives 6 steps and 1/60 s gives
        // 1. The state is pushed on every step, so down=false keeps the button actively up.
        for (int i = 0; i < Mathf.CeilToInt(seconds * 60f); i++) { body.inputBank.skill4.PushState(down); EngineLoop.Step(); }
    }

    // Special held (or left up) until done, for at most max seconds; returns the time taken (float time: allow a little rounding).
    static float SpecialUntil(CharacterBody body, Func<bool> done, bool down, float max = 30f)
    {
        // Returns the elapsed fixed time. The done check runs before each step, so a condition
        // that is already true returns 0. When max runs out the loop simply stops, and callers
        // must assert on the returned time or the state.
        float start = Time.fixedTime;
        while (!done() && Time.fixedTime < start + max) Special(body, 1f / 60f, down);
        return Time.fixedTime - start;
    }

    // Primary held on a Lemurian standing in front; when it dies the next one steps in 0.25 s later.
    void Fight(CharacterBody shadow, float seconds)
    {
        // Enemy is null between lives. Because diedAt starts at -1, the first Lemurian spawns on
        // the first step (0 >= -0.75).
        CharacterBody enemy = null;
        float diedAt = -1f;
        for (int i = 0; i < Mathf.CeilToInt(seconds * 60f); i++)
        {
            // A dead enemy is dropped and its death time kept, so the next spawn waits until
            // fixedTime reaches diedAt + 0.25, about 15 steps.
            if (enemy && !enemy.healthComponent.alive) { enemy = null; diedAt = Time.fixedTime; }
            // Each enemy spawns 2.5 units along Shadow's facing, so primary attacks reach it
            // without turning.
            if (!enemy && Time.fixedTime >= diedAt + 0.25f) enemy = Enemy(shadow.transform.position + shadow.characterDirection.forward * 2.5f);
            shadow.inputBank.skill1.PushState(true);
            // Special is held up on every step so the held primary never starts the special
            // mid-fight.
            shadow.inputBank.skill4.PushState(false);
            EngineLoop.Step();
        }
        // Primary is released with one more step, so the next caller starts with no buttons held.
        shadow.inputBank.skill1.PushState(false);
        EngineLoop.Step();
    }

    // Uninhibited unlocked as its achievement would, chosen in the loadout, and 18 s of Chaos Mode fought through
    // (halfway is called after 9.5 s with the time Chaos Mode began).
    CharacterBody ShadowReadyForUninhibited(Action<CharacterBody, float> halfway)
    {
        // The grant must come before Shadow(...), since spawning with the locked skill needs the
        // unlock already in the profile.
        Host.user.userProfile.GrantUnlockable(uninhibitedUnlockable);
        CharacterBody shadow = Shadow(uninhibitedSkill);
        Assert.Same(ShadowTheHedgehog.Modules.Survivors.ShadowTheHedgehogCharacter.uninhibitedSkillDef, shadow.skillLocator.special.skillDef);
        // Special is held for at most 1 s until the Chaos Mode buff appears, and start marks that
        // moment.
        SpecialUntil(shadow, () => shadow.HasBuff(chaosMode), true, 1f);
        float start = Time.fixedTime;
        // Releasing for 0.1 s ends the tap; the 9.4 s of fighting that follows puts the halfway
        // call at 9.5 s after start.
        Special(shadow, 0.1f, false);
        Fight(shadow, 9.4f);
        halfway(shadow, start);
        // The remaining time is read from the clock, so any stepping done by halfway is absorbed.
        // If halfway spends 0.5 s, this fights 18.2 − 10.0 = 8.2 s, and the mode has run 18.2 s
        // either way.
        Fight(shadow, 18.2f - (Time.fixedTime - start));
        // Chaos Mode must still be on after 18.2 s, which needs kills to have paid back the drain.
        Assert.True(shadow.HasBuff(chaosMode));
        return shadow;
    }

    [Fact]
    public void TappingSpecialEntersChaosModeWhichDrainsTheMeterPaysForHitsAndEndsEmpty()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        BuffDef shred = Buff("bdShadowGunShred"), mark = Buff("bdShadowChaosMark");
        // Stats before the mode, which the multiplier checks below compare against.
        var before = (shadow.damage, shadow.armor, shadow.moveSpeed, shadow.attackSpeed);
        // A 30 s shred buff that entering Chaos Mode must clear.
        shadow.AddTimedBuff(shred, 30f);
        int streaks = 0;
        // Counts streak events for this body only. The event is static, so the handler is removed
        // in finally even when an assert fails.
        Action<CharacterBody> onStreak = body => streaks += body == shadow ? 1 : 0;
        ChaosModeController.onServerChaosStreak += onStreak;
        try
        {
            // Holding 0.3 s (18 steps) keeps the body in the input state that tells a tap from a
            // hold. Releasing makes it a tap and starts ChaosModeActivate.
            Special(shadow, 0.3f);
            Assert.IsType<ChaosSpecialInput>(BodyState(shadow));
            Special(shadow, 0.1f, false);
            Assert.IsType<ChaosModeActivate>(BodyState(shadow));
            Assert.True(shadow.HasBuff(chaosMode));
            Assert.False(shadow.HasBuff(shred));
            // One more 0.1 s lets the stats recalculate with the buff. The 1.15 multipliers turn a
            // damage of 10 into 11.5, and armor gains a flat 10.
            Special(shadow, 0.1f, false);
            Assert.Equal(before.damage * 1.15f, shadow.damage, 3);
            Assert.Equal(before.armor + 10f, shadow.armor, 3);
            Assert.Equal(before.moveSpeed * 1.15f, shadow.moveSpeed, 3);
            Assert.Equal(before.attackSpeed * 1.15f, shadow.attackSpeed, 3);

            float meter = boost.boostMeter;
            Special(shadow, 2f, false);
            // 2 s of Chaos Mode must drain 20 from the meter, i.e. 10 a second, checked to whole
            // units.
            Assert.Equal(meter - 20f, boost.boostMeter, 0);

            // Hits on a sturdy enemy: the fight pool pays up to 0.5% a hit, the marked enemy's pool more.
            CharacterBody solus = Enemy(shadow.transform.position + shadow.characterDirection.forward * 2.5f, "SolusHeartBody");
            // Tracks the best pay in a single step, kept separately for steps when the enemy
            // carries the mark and when it does not.
            float unmarkedBest = 0f, markedBest = 0f, last = boost.boostMeter;
            // 180 steps is 3 s of primary on the sturdy enemy.
            for (int i = 0; i < 180; i++)
            {
                shadow.inputBank.skill1.PushState(true);
                EngineLoop.Step();
                // The drain of 10/60 ≈ 0.167 per step is added back, so a step where the meter
                // rose by 0.333 counts as 0.5 paid.
                float paid = boost.boostMeter - last + 10f / 60f;
                last = boost.boostMeter;
                if (solus.HasBuff(mark)) markedBest = Mathf.Max(markedBest, paid);
                else unmarkedBest = Mathf.Max(unmarkedBest, paid);
            }
            shadow.inputBank.skill1.PushState(false);
            Assert.Equal(0.5f, unmarkedBest, 2);
            Assert.True(markedBest > 0.6f, $"marked pays {markedBest}");
            // Removed so that the Lemurians in Fight are the only targets.
            UnityEngine.Object.Destroy(solus.gameObject);

            // Kills keep the meter up past 20 s of Chaos Mode; then it drains to 0 and the mode ends.
            Fight(shadow, 15.5f);
            // By now the mode has run past 20 s and is still on, kept up by kills paying into the
            // meter.
            Assert.True(shadow.HasBuff(chaosMode));
            // Exactly one streak event has fired for this body over the whole run.
            Assert.Equal(1, streaks);
            // Waiting 1 s idle first means no kill pays in while draining. The time to empty must
            // then be meter/10 within 0.1 s: a meter of 60 takes about 6 s. SpecialUntil gives up
            // after 12 s.
            Special(shadow, 1f, false);
            meter = boost.boostMeter;
            Assert.Equal(meter / 10f, SpecialUntil(shadow, () => !shadow.HasBuff(chaosMode), false, 12f), 0.1);
            Assert.InRange(boost.boostMeter, 0f, 0.2f);
            // One step lets the stats recalculate without the buff, and the special's stock is
            // left at 0 once the mode ends.
            Special(shadow, 1f / 60f, false);
            Assert.Equal(before.damage, shadow.damage, 3);
            Assert.Equal(0, shadow.skillLocator.special.stock);
        }
        finally { ChaosModeController.onServerChaosStreak -= onStreak; }
    }

    [Fact]
    public void HoldingSpecialTurnsTheWholeMeterIntoATimedChaosBlast()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        CharacterBody near = Enemy(new Vector3(0f, 0f, 5f), "SolusHeartBody"), edge = Enemy(new Vector3(0f, 0f, 30f)), outside = Enemy(new Vector3(0f, 0f, 40f));
        var reports = new List<int>();
        Action<CharacterBody, int> onHit = (body, count) => reports.Add(count);
        ChaosBlast.onServerEnemiesHit += onHit;
        try
        {
            // Holding turns into ChaosBlast after 0.78–0.855 s (47 to 52 steps), and the whole
            // meter is taken at once.
            Assert.InRange(SpecialUntil(shadow, () => BodyState(shadow) is ChaosBlast, true, 2f), 0.78f, 0.855f);
            Assert.Equal(0f, boost.boostMeter);

            // 50 damage from an enemy during the blast must leave health full.
            shadow.healthComponent.TakeDamage(new DamageInfo { damage = 50f, attacker = near.gameObject, position = shadow.corePosition });
            Assert.Equal(shadow.healthComponent.fullHealth, shadow.healthComponent.health);

            // Full meter, power 1: 2 x 100% a blast, every 0.25 s from 1.5 s on, for 2.5 s.
            var blasts = new List<int>();
            // Damage that a full-meter blast deals to the near enemy: two hits of 100% each.
            float last = near.healthComponent.health, perBlast = 2f * shadow.damage;
            for (int i = 1; i <= 5 * 60; i++)
            {
                Special(shadow, 1f / 60f, false);
                float lost = last - near.healthComponent.health;
                last = near.healthComponent.health;
                // Steps with no loss are skipped. A step that does lose health must hold one or
                // two blasts' worth, since two blasts can land on the same step.
                if (lost == 0f) continue;
                blasts.Add(i);
                Assert.True(Mathf.Abs(lost - perBlast) < 0.01f || Mathf.Abs(lost - 2f * perBlast) < 0.01f, $"blast took {lost}");
            }
            // The first hit lands about 1.5 s (steps 87–93) after the blast state began.
            Assert.InRange(blasts[0] / 60f, 1.45f, 1.55f);
            // Blasts every 0.25 s from 1.5 s to 4.0 s give 11 ticks; a count of 10 allows two to
            // merge into one step.
            Assert.InRange(blasts.Count, 10, 11);
            // Zip pairs each hit step with the next one, and every gap must be 14–16 steps, about
            // 0.25 s.
            Assert.All(blasts.Zip(blasts.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 14, 16));
            // The Lemurian at 30 units is in reach and dies, while the one at 40 is never touched.
            Assert.False(edge.healthComponent.alive);
            Assert.Equal(outside.healthComponent.fullHealth, outside.healthComponent.health);
            // This handler saw the hit event exactly twice, reporting 1 and then 2, in that order.
            Assert.Equal(new[] { 1, 2 }, reports);
            Assert.IsNotType<ChaosBlast>(BodyState(shadow));
        }
        finally { ChaosBlast.onServerEnemiesHit -= onHit; }
    }

    [Fact]
    public void UninhibitedUnlockedAndEquippedIsEnteredAfter18SecondsOfChaosModeAndLeftByHoldingAgain()
    {
        CharacterBody shadow = ShadowReadyForUninhibited((body, start) =>
        {
            // Before it is ready the HUD bar fills toward 18 s and the special's icon counts down.
            float elapsed = Time.fixedTime - start;
            // The bar is the Background/Fill image under the HUD's ChaosStreakHUD. At 9.5 s it
            // should be 9.5/18 ≈ 0.53 full.
            Image fill = Host.user.hud.GetComponentInChildren<ChaosStreakHUD>().transform.Find("Background/Fill").GetComponent<Image>();
            Assert.True(fill.enabled);
            Assert.Equal(elapsed / 18f, fill.fillAmount, 2);
            var icon = Host.user.hud.skillIcons[3].cooldownText;
            Assert.True(icon.gameObject.activeSelf);
            // The special's cooldown text counts whole seconds left, rounded up: 18 − 9.5 = 8.5
            // shows "9".
            Assert.Equal(Mathf.CeilToInt(18f - elapsed).ToString(), icon.text);
        });
        Image bar = Host.user.hud.GetComponentInChildren<ChaosStreakHUD>().transform.Find("Background/Fill").GetComponent<Image>();
        // After 18.2 s the bar is full and the countdown text is hidden.
        Assert.Equal(1f, bar.fillAmount);
        Assert.False(Host.user.hud.skillIcons[3].cooldownText.gameObject.activeSelf);
        // Stats with Chaos Mode on, from which Uninhibited's own multipliers are derived below.
        var before = (shadow.damage, shadow.armor, shadow.moveSpeed, shadow.attackSpeed);

        // A hold of 0.28–0.355 s (17 to 22 steps) enters UninhibitedEnter, well before the 0.78 s
        // a Chaos Blast needs.
        Assert.InRange(SpecialUntil(shadow, () => BodyState(shadow) is UninhibitedEnter, true, 1f), 0.28f, 0.355f);
        Special(shadow, 0.5f, false);
        // Damage with no attacker during the entry must leave health full.
        shadow.healthComponent.TakeDamage(new DamageInfo { damage = 50f, position = shadow.corePosition });
        Assert.Equal(shadow.healthComponent.fullHealth, shadow.healthComponent.health);
        ShadowRings rings = shadow.modelLocator.modelTransform.GetComponent<ShadowRings>();
        // The 0.5 s already stepped plus the rest of the state must add up to
        // UninhibitedEnter.duration within 0.05 s.
        Assert.Equal(UninhibitedEnter.duration, 0.5f + SpecialUntil(shadow, () => !(BodyState(shadow) is UninhibitedEnter), false), 0.05);
        Assert.True(rings.IsHidden(ShadowRings.Left) && rings.IsHidden(ShadowRings.Right));
        Assert.True(shadow.HasBuff(uninhibited));
        // The entry's invincibility is gone once the form is on.
        Assert.False(shadow.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        Special(shadow, 1f / 60f, false);
        // Chaos Mode's 1.15 is divided out and the form's own multiplier applied. A base damage of
        // 10 is 11.5 in Chaos Mode and 16.5 here. Attack and move speed use 1.4, and armor stays
        // as it was in Chaos Mode.
        Assert.Equal(before.damage / 1.15f * 1.65f, shadow.damage, 3);
        Assert.Equal(before.attackSpeed / 1.15f * 1.4f, shadow.attackSpeed, 3);
        Assert.Equal(before.moveSpeed / 1.15f * 1.4f, shadow.moveSpeed, 3);
        Assert.Equal(before.armor, shadow.armor, 3);

        // Strain: 2%/s + 0.1%/s per second in the form, 10 stacks a percent, each a 0.1% of max health.
        Special(shadow, 2f, false);
        // Strain grows by 20 + t stacks a second, so about 2 s in the form gives 40 + 2 = 42
        // stacks; the range allows for entry timing.
        int stacks = shadow.GetBuffCount(strain);
        Assert.InRange(stacks, 40, 46);
        // Each stack removes 0.1% of the 110 maximum, so 42 stacks leave 110 × 0.958 ≈ 105.4.
        Assert.Equal(110.0 * (1.0 - stacks / 1000.0), shadow.maxHealth, 0.2);
        Fight(shadow, 3f);
        // Three seconds of hits must bring strain below the count read before.
        Assert.True(shadow.GetBuffCount(strain) < stacks, $"strain {shadow.GetBuffCount(strain)} after hits");

        // Holding 0.35 s in the form exits it and removes both Uninhibited and Chaos Mode.
        Special(shadow, 0.35f);
        Assert.IsType<UninhibitedExit>(BodyState(shadow));
        Assert.False(shadow.HasBuff(uninhibited) || shadow.HasBuff(chaosMode));
        stacks = shadow.GetBuffCount(strain);
        Special(shadow, 2f, false);
        Assert.False(rings.IsHidden(ShadowRings.Left) || rings.IsHidden(ShadowRings.Right));
        // Out of the form, 2 s clear about 40 stacks (20 a second), never going below 0.
        Assert.InRange(shadow.GetBuffCount(strain), Mathf.Max(0, stacks - 41), Mathf.Max(0, stacks - 39));
    }

    [Fact]
    public void ChaosSpecialWaitsForBoostMeterAndATapInChaosModeKeepsTheMode()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        // Boost is held while moving forward, for up to 6 s, until the meter is empty. Then 0.6 s
        // idle lets it refill to between 1 and 20.
        shadow.inputBank.moveVector = Vector3.forward;
        for (int i = 0; i < 6 * 60 && boost.boostMeter > 0f; i++) { shadow.inputBank.skill3.PushState(true); EngineLoop.Step(); }
        shadow.inputBank.skill3.PushState(false);
        shadow.inputBank.moveVector = Vector3.zero;
        Special(shadow, 0.6f, false);
        Assert.InRange(boost.boostMeter, 1f, 20f);

        // An emptied meter holds the special back until it is a quarter full again.
        Special(shadow, 0.2f);
        // With the meter under a quarter, pressing Special does not reach the input state, and no
        // mode starts.
        Assert.IsNotType<ChaosSpecialInput>(BodyState(shadow));
        Special(shadow, 0.1f, false);
        Assert.False(shadow.HasBuff(chaosMode));
        // Waits for the meter to reach 25, treating the refill as 10 a second, plus 0.1 s. A meter
        // of 6 waits 1.9 + 0.1 = 2.0 s.
        Special(shadow, (25f - boost.boostMeter) / 10f + 0.1f, false);
        Special(shadow, 0.2f);
        Special(shadow, 0.1f, false);
        Assert.True(shadow.HasBuff(chaosMode));

        // A second tap in Chaos Mode goes back to the main state with the mode, the meter and the stock as they were.
        Special(shadow, 0.5f, false);
        // A second press 0.5 s into the mode enters the input state again.
        Special(shadow, 0.2f);
        Assert.IsType<ChaosSpecialInput>(BodyState(shadow));
        float meter = boost.boostMeter;
        // Two released steps later the body is back in its main state. The meter may drop by up to
        // 0.5, more than the two steps' drain of 0.33, and the stock stays at 1.
        Special(shadow, 1f / 60f, false);
        Special(shadow, 1f / 60f, false);
        Assert.True(shadow.IsInMainState());
        Assert.True(shadow.HasBuff(chaosMode));
        Assert.InRange(boost.boostMeter, meter - 0.5f, meter);
        Assert.Equal(1, shadow.skillLocator.special.stock);
    }

    [Fact]
    public void ChaosBlastFromAPartMeterScalesDamageAndRadiusEndsChaosModeAndNeverHitsShadow()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        // A tap into Chaos Mode, then 4 s idle so the meter drains to part full.
        Special(shadow, 0.2f);
        Special(shadow, 4f, false);
        // Damage read while Chaos Mode is on; the expected blast damage below scales from this
        // value.
        float damage = shadow.damage;
        Assert.True(shadow.HasBuff(chaosMode));
        float power = 0f;
        // Special is held one step at a time for up to 2 s, recording meter/100 before each step.
        // Power is therefore the fraction of the meter present when the blast began.
        for (int i = 0; i < 120 && !(BodyState(shadow) is ChaosBlast); i++) { power = boost.boostMeter / 100f; Special(shadow, 1f / 60f); }
        Assert.InRange(power, 0.5f, 0.7f);
        Special(shadow, 0.1f, false);
        Assert.False(shadow.HasBuff(chaosMode));

        // The radius grows linearly from 22 at power 0.5 to 32 at full power, so power 0.6 gives
        // 24. The two test enemies sit 1.5 units inside and outside that radius.
        float radius = Mathf.Lerp(22f, 32f, (power - 0.5f) / 0.5f);
        CharacterBody near = Enemy(new Vector3(0f, 0f, 5f), "SolusHeartBody"), inside = Enemy(new Vector3(0f, 0f, radius - 1.5f)), beyond = Enemy(new Vector3(0f, 0f, radius + 1.5f));
        var reports = new List<int>();
        Action<CharacterBody, int> onHit = (body, count) => reports.Add(count);
        ChaosBlast.onServerEnemiesHit += onHit;
        try
        {
            // Each blast is two hits of damage × Lerp(0.3, 1, power). Power 0.6 gives 0.72, so a
            // blast deals 1.44 × damage.
            float last = near.healthComponent.health, perBlast = 2f * Mathf.Lerp(0.3f, 1f, power) * damage;
            for (int i = 0; i < 4 * 60; i++)
            {
                Special(shadow, 1f / 60f, false);
                float lost = last - near.healthComponent.health;
                last = near.healthComponent.health;
                // Each step's loss must be zero, one blast's worth within 1%, or two within 2%.
                Assert.True(lost == 0f || Mathf.Abs(lost / perBlast - 1f) < 0.01f || Mathf.Abs(lost / perBlast - 2f) < 0.02f, $"blast took {lost}, not {perBlast}");
            }
            Assert.True(near.healthComponent.health < near.healthComponent.fullHealth);
            Assert.True(inside.healthComponent.health < inside.healthComponent.fullHealth);
            Assert.Equal(beyond.healthComponent.fullHealth, beyond.healthComponent.health);
            // The last report is 2, and Shadow's own health stays full throughout.
            Assert.Equal(2, reports.Last());
            Assert.Equal(shadow.healthComponent.fullHealth, shadow.healthComponent.health);
        }
        finally { ChaosBlast.onServerEnemiesHit -= onHit; }
    }

    [Fact]
    public void UninhibitedIsNotReadyBefore18SecondsAndFullStrainForcesTheKnockdown()
    {
        CharacterBody shadow = ShadowReadyForUninhibited((body, start) =>
        {
            // At 9.5 s, a 0.5 s hold must not start Uninhibited, must grant no invincibility and
            // must leave the mode on.
            Special(body, 0.5f);
            Assert.IsNotType<UninhibitedEnter>(BodyState(body));
            Assert.False(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.True(body.HasBuff(chaosMode));
        });
        Special(shadow, 0.35f);
        // Waits at most 4 s for the entry to finish.
        SpecialUntil(shadow, () => !(BodyState(shadow) is UninhibitedEnter), false, 4f);
        Assert.True(shadow.HasBuff(uninhibited));

        // Strain grows by 20 + t stacks a second: 600 after 20 s in the form.
        Assert.Equal(20.0, SpecialUntil(shadow, () => BodyState(shadow) is UninhibitedKnockdown, false), 0.2);
        Assert.Equal(600, shadow.GetBuffCount(strain));
        Special(shadow, 1f / 60f, false);
        // One step later the exhausted buff is on, both modes are off and the meter is empty.
        Assert.True(shadow.HasBuff(Buff("bdShadowUninhibitedExhausted")));
        Assert.False(shadow.HasBuff(uninhibited) || shadow.HasBuff(chaosMode));
        Assert.InRange(shadow.GetComponent<BoostLogic>().boostMeter, 0f, 0.2f);
        // The knockdown lasts past 4.8 s and ends by 5.2 s. It then returns to the main state,
        // clears exhaustion and shows the rings.
        Special(shadow, 4.8f, false);
        Assert.IsType<UninhibitedKnockdown>(BodyState(shadow));
        Special(shadow, 0.4f, false);
        Assert.True(shadow.IsInMainState());
        Assert.False(shadow.HasBuff(Buff("bdShadowUninhibitedExhausted")));
        ShadowRings rings = shadow.modelLocator.modelTransform.GetComponent<ShadowRings>();
        Assert.False(rings.IsHidden(ShadowRings.Left) || rings.IsHidden(ShadowRings.Right));
    }

    [Fact]
    public void SuperFormTakesUninhibitedAwayAndClearsItsStrain()
    {
        CharacterBody shadow = ShadowReadyForUninhibited((body, start) => { });
        Special(shadow, 0.35f);
        SpecialUntil(shadow, () => !(BodyState(shadow) is UninhibitedEnter), false, 4f);
        Special(shadow, 2f, false);
        Assert.True(shadow.HasBuff(uninhibited));
        // After 2 s in the form strain is over 30 stacks, so the clearing below is visible.
        Assert.True(shadow.GetBuffCount(strain) > 30);
        // Switching to the super form and stepping once must remove Uninhibited and every strain
        // stack.
        shadow.GetComponent<HedgehogUtils.Forms.FormComponent>().SetForm(HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef);
        Special(shadow, 1f / 60f, false);
        Assert.False(shadow.HasBuff(uninhibited));
        Assert.Equal(0, shadow.GetBuffCount(strain));
    }
}
