// Jobs 2, 3, 4, 6 and 7: Shadow's skills, pressed on his InputBankTest on flat ground with an enemy in front.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HedgehogUtils.Boost;
using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.SkillStates;
using UnityEngine;
using Xunit;

public class BodySkillTests : Game
{
    // Every hit the game reports while the test runs; the damage before armor and crit is the skill's coefficient x damage.
    readonly List<DamageReport> reports = new List<DamageReport>();

    /// <summary>
    /// Subscribes the list's Add to the global server damage event, so each hit dealt while the
    /// test runs is appended in the order it is reported.
    /// </summary>
    public BodySkillTests() => GlobalEventManager.onServerDamageDealt += reports.Add;

    public override void Dispose()
    {
        // Unsubscribes before the base teardown, so hits dealt in later tests do not reach this
        // instance's list.
        GlobalEventManager.onServerDamageDealt -= reports.Add;
        base.Dispose();
    }

    /// <summary>
    /// Returns the raw damage of each recorded hit on one victim, in the order dealt; the tests
    /// compare these values with coefficient × shadow.damage.
    /// </summary>
    float[] Hits(CharacterBody victim) => reports.Where(r => r.victimBody == victim).Select(r => r.damageInfo.damage).ToArray();

    static void Destroy(params CharacterBody[] bodies)
    {
        foreach (CharacterBody body in bodies) UnityEngine.Object.Destroy(body.gameObject);
        // One engine step after queuing the destroys lets them take effect before the next round
        // spawns fresh bodies.
        EngineLoop.Step();
    }

    static void Jump(CharacterBody body)
    {
        // Presses jump briefly, then releases it long enough to leave the ground; with a 0.02 s
        // fixed step that is one pressed step and fifteen released ones.
        Hold(0.02f, () => body.inputBank.jump.PushState(true));
        Hold(0.3f, () => body.inputBank.jump.PushState(false));
    }

    // Steps time while `each` holds the buttons, until `until` is true or the time runs out.
    static void Hold(float seconds, Action each, Func<bool> until = null)
    {
        // The step count is ceil(seconds / fixedDeltaTime), so 1 s at 0.02 s gives 50 steps; until
        // is checked before each step, so a condition that is already true runs none, and each
        // runs before its step so that step reads the inputs.
        for (int i = 0; i < Mathf.CeilToInt(seconds / Time.fixedDeltaTime) && (until == null || !until()); i++)
        {
            each();
            EngineLoop.Step();
        }
    }

    [Fact]
    public void HoldingPrimaryNearAnEnemyLandsTheFiveHitComboMarksTheEnemyAndRefundsBoost()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 3f), "BeetleBody");
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        boost.boostMeter = 50f;
        var refunds = new List<float>();
        // Presses primary one step at a time, for at most 300 steps, until the enemy has taken
        // five hits.
        for (int i = 0; i < 300 && Hits(enemy).Length < 5; i++)
        {
            int hits = Hits(enemy).Length;
            float meter = boost.boostMeter;
            shadow.inputBank.skill1.PushState(true);
            EngineLoop.Step();
            // On a step that adds a hit, the refund is the meter change less one step of passive
            // regen; this assumes no more than one hit lands per step.
            if (Hits(enemy).Length > hits) refunds.Add(boost.boostMeter - meter - boost.boostRegen * Time.fixedDeltaTime);
        }
        // Four hits at 2x damage and a finisher at 6x, each matched within 0.01.
        Assert.Equal(new[] { 2f, 2f, 2f, 2f, 6f }.Select(c => c * shadow.damage), Hits(enemy), new Close(0.01f));
        Assert.All(refunds, r => Assert.Equal(1f, r, 3));
        Assert.True(enemy.HasBuff(Buff("bdShadowChaosMark")));
    }

    [Fact]
    public void PrimaryWithADistantTargetDashesInABallHitsForSixHundredPercentLaunchesItAndTricks()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 15f), "BeetleBody");
        Steps(0.2f);
        float armor = shadow.armor;
        // Counts the trick messages received so far, so the check after the hit looks for exactly
        // one new message.
        int tricks = R2API.Networking.NetworkingAPI.received.OfType<ShadowTrickMessage>().Count();
        var dashArmor = new List<float>();
        // Holds primary for up to 1.5 s, stopping at the first hit, and samples armor only on
        // steps spent in the dash state with the ball armor buff.
        Hold(1.5f, () =>
        {
            shadow.inputBank.skill1.PushState(true);
            if (BodyState(shadow) is HomingAttack && shadow.HasBuff(Buff("bdShadowBallArmor"))) dashArmor.Add(shadow.armor);
        }, () => Hits(enemy).Length > 0);
        // One more step after the hit, so the enemy's launch and the removal of the ball armor
        // buff can be seen.
        EngineLoop.Step();
        Assert.NotEmpty(dashArmor);
        // The body recalculates its stats on its own step, so the first step of the buff may still show the old armor.
        Assert.All(dashArmor.Skip(1), a => Assert.Equal(armor + 100f, a));
        Assert.Equal(new[] { 6f * shadow.damage }, Hits(enemy));
        Assert.IsType<HedgehogUtils.Launch.Launched>(BodyState(enemy));
        Assert.Equal(tricks + 1, R2API.Networking.NetworkingAPI.received.OfType<ShadowTrickMessage>().Count());
        Assert.False(shadow.HasBuff(Buff("bdShadowBallArmor")));
    }

    [Fact]
    public void HoldingSecondaryChargesChaosSpearLevelsThatFireMoreSpearsDebuffAndStun()
    {
        // Per charge level: hold time, spear count, damage coefficient per spear, debuff duration
        // and stun duration; level 0 is a short tap.
        var (holdSeconds, spears, coefficient, debuffSeconds, stunSeconds) = (new[] { 0.1f, 1f, 2f }, new[] { 1, 3, 5 }, new[] { 3f, 2f, 2.5f }, new[] { 4.5f, 5f, 6f }, new[] { 1f, 1.25f, 1.5f });
        for (int level = 0; level < 3; level++)
        {
            // Each level uses fresh bodies, so stock, buffs and hits start clean.
            CharacterBody shadow = Shadow();
            CharacterBody enemy = Enemy(new Vector3(0f, 0f, 6f), "BeetleBody");
            GenericSkill secondary = shadow.skillLocator.secondary;
            var stockSpentAt = new List<float>();
            float start = Time.fixedTime;
            int stock = secondary.stock;
            // Holds one step longer than the level's time and logs each drop in stock since the
            // previous step as the time a level was charged; level 2, for example, logs three
            // spends at about 0, 0.9 and 1.8 s.
            Hold(holdSeconds[level] + Time.fixedDeltaTime, () =>
            {
                if (secondary.stock < stock) stockSpentAt.Add(Time.fixedTime - start);
                stock = secondary.stock;
                shadow.inputBank.skill2.PushState(true);
            });
            // Releasing throws the charged spears, and the 0.3 s gives them time to land.
            Hold(0.3f, () => shadow.inputBank.skill2.PushState(false));
            Assert.Equal(level + 1, stockSpentAt.Count);
            // Spends are measured from the first one and must come 0.9 s apart, within 0.05 s.
            Assert.Equal(Enumerable.Range(0, level + 1).Select(l => l * 0.9f), stockSpentAt.Select(t => t - stockSpentAt[0]), new Close(0.05f));
            Assert.Equal(Enumerable.Repeat(coefficient[level] * shadow.damage, spears[level]), Hits(enemy), new Close(0.01f));
            Assert.Equal(spears[level], enemy.GetBuffCount(Buff("bdShadowChaosSpearDebuff")));
            // Every timed buff on the enemy must have the level's duration, so a timed buff from
            // any other source would also be checked here.
            Assert.All(enemy.timedBuffs, debuff => Assert.Equal(debuffSeconds[level], debuff.totalDuration));
            Assert.Equal(stunSeconds[level], Assert.IsType<StunState>(BodyState(enemy)).stunDuration);
            // Removes both bodies, so the next level's pair is the only one on the field.
            Destroy(shadow, enemy);
        }
        CharacterBody thrower = Shadow(), guarded = Enemy(new Vector3(0f, 0f, 6f), "BeetleBody");
        // An invincible target must take neither the debuff nor the stun from a level 0 throw.
        guarded.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
        Hold(0.1f + Time.fixedDeltaTime, () => thrower.inputBank.skill2.PushState(true));
        Hold(0.3f, () => thrower.inputBank.skill2.PushState(false));
        Assert.False(guarded.HasBuff(Buff("bdShadowChaosSpearDebuff")));
        Assert.IsNotType<StunState>(BodyState(guarded));
    }

    [Fact]
    public void HoldingUtilityOnTheGroundBoostsWithSpeedAndArmorDrainsTheMeterAndEndsInBrakeOrIdle()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        shadow.inputBank.moveVector = Vector3.forward;
        float armor = shadow.armor, walk = shadow.moveSpeed;
        // One second of holding utility on the ground with a forward move input.
        Hold(1f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<NewBoost>(BodyState(shadow));
        Assert.True(shadow.HasBuff(Buff("bdShadowBoost")));
        // Full-health boost speed is 1.65x walk speed times the sprint multiplier, to three
        // decimals.
        Assert.Equal(walk * 1.65f * shadow.sprintingSpeedMultiplier, shadow.moveSpeed, 3);
        Assert.Equal(armor + 50f, shadow.armor);
        // The expected meter assumes a start of 100, an up-front cost of 10 and one second of
        // drain net of regen, rounded to whole units.
        Assert.Equal(100f - 10f - (boost.boostMeterDrain - boost.boostRegen) * 1f, boost.boostMeter, 0);
        // Releasing mid-boost must end in the brake state and drop the boost buff.
        Hold(0.05f, () => shadow.inputBank.skill3.PushState(false));
        Assert.IsType<SonicBrake>(BodyState(shadow));
        Assert.False(shadow.HasBuff(Buff("bdShadowBoost")));

        shadow.healthComponent.health = shadow.healthComponent.fullHealth * 0.8f;
        Hold(1f, () => shadow.inputBank.skill3.PushState(true));
        // At 80% health the boost multiplier is 1.35 instead of 1.65.
        Assert.Equal(walk * 1.35f * shadow.sprintingSpeedMultiplier, shadow.moveSpeed, 3);
        // Keeps holding for up to 5 s, until the boost ends on its own; the meter is then nearly
        // empty and the state is the idle one.
        Hold(5f, () => shadow.inputBank.skill3.PushState(true), () => !(BodyState(shadow) is NewBoost));
        Assert.True(boost.boostMeter < 1f);
        Assert.IsType<ShadowTheHedgehog.SkillStates.BoostIdle>(BodyState(shadow));
    }

    [Fact]
    public void UtilityInTheAirWithHalfTheMeterBlinksInvisiblyRejectsAHitFreezesTheAttackerAndAirBoosts()
    {
        CharacterBody shadow = Shadow();
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 12f));
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        CharacterModel model = shadow.modelLocator.modelTransform.GetComponent<CharacterModel>();
        shadow.inputBank.moveVector = Vector3.forward;
        // Jumps first, so the utility press happens in the air.
        Jump(shadow);
        Assert.False(shadow.characterMotor.isGrounded);
        float meter = boost.boostMeter, health = shadow.healthComponent.health, startZ = shadow.transform.position.z, blinkMeter = 0f, blinkZ = 0f;
        var invisibleSteps = new List<float>();
        // While utility is held for 0.4 s, this records where the post-blink air boost starts, the
        // meter on ChaosControl steps before Shadow turns invisible, and each step on which he is
        // invisible with the Chaos Control buff.
        Hold(0.4f, () =>
        {
            shadow.inputBank.skill3.PushState(true);
            if (BodyState(shadow) is ChaosControlAirBoost && blinkZ == 0f) blinkZ = shadow.transform.position.z;
            if (BodyState(shadow) is not ChaosControl) return;
            if (invisibleSteps.Count == 0) blinkMeter = boost.boostMeter;
            if (model.invisibilityCount > 0 && shadow.HasBuff(Buff("bdShadowChaosControl"))) invisibleSteps.Add(Time.fixedTime);
            // On the third invisible step the enemy fires a 20-damage blast at Shadow, which must
            // deal no damage and must freeze the enemy.
            if (invisibleSteps.Count == 3) new BlastAttack { attacker = enemy.gameObject, teamIndex = TeamIndex.Monster, position = shadow.corePosition, radius = 3f, baseDamage = 20f }.Fire();
        });
        // The blink moves Shadow 25 to 25.5 m forward, invisibility lasts 12 steps and the blink
        // costs 50 meter, rounded to whole units.
        Assert.InRange(blinkZ - startZ, 25f, 25.5f);
        Assert.Equal(12, invisibleSteps.Count);
        Assert.Equal(meter - 50f, blinkMeter, 0);
        Assert.Equal(health, shadow.healthComponent.health);
        // The blast's attacker gets a 2 s time-stop debuff, a freezer component and a stopped
        // animator.
        Assert.Equal(2f, enemy.timedBuffs.Single(b => b.buffIndex == Buff("bdShadowTimeStop").buffIndex).totalDuration);
        Assert.NotNull(enemy.GetComponent<TimeStopFreezer>());
        Assert.Equal(0f, enemy.modelLocator.modelTransform.GetComponent<Animator>().speed);
        Assert.IsType<ChaosControlAirBoost>(BodyState(shadow));
        Assert.Equal(0, model.invisibilityCount);

        // Waits up to 3 s for Shadow to land; on the ground the same button then boosts instead.
        Hold(3f, () => shadow.inputBank.skill3.PushState(false), () => shadow.characterMotor.isGrounded);
        Hold(0.1f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<NewBoost>(BodyState(shadow));
        Hold(0.6f, () => shadow.inputBank.skill3.PushState(false));
        // A full meter in the air brings Chaos Control back.
        boost.boostMeter = 100f;
        Jump(shadow);
        Hold(0.05f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<ChaosControl>(BodyState(shadow));
    }

    static void EnterChaosMode(CharacterBody shadow)
    {
        // Taps special for 0.1 s and releases it for 0.6 s, then checks for the Chaos Mode buff
        // that later steps in the calling tests depend on.
        Hold(0.1f, () => shadow.inputBank.skill4.PushState(true));
        Hold(0.6f, () => shadow.inputBank.skill4.PushState(false));
        Assert.True(shadow.HasBuff(Buff("bdShadowChaosMode")));
    }

    [Fact]
    public void ChaosSpearLevelsWaitForStockAndQuickenWithAttackSpeed()
    {
        CharacterBody shadow = Shadow();
        GenericSkill secondary = shadow.skillLocator.secondary;
        // Twenty stacks of the haste buff give an attack speed of 1.5, checked after 0.1 s.
        shadow.SetBuffCount(Buff("bdShadowGunHaste").buffIndex, 20);
        Steps(0.1f);
        Assert.Equal(1.5f, shadow.attackSpeed, 3);
        float start = Time.fixedTime, levelUp = 0f;
        Hold(1f, () =>
        {
            // Records how long holding secondary takes until the stock first reads 1.
            if (levelUp == 0f && secondary.stock == 1) levelUp = Time.fixedTime - start;
            shadow.inputBank.skill2.PushState(true);
        });
        // Charge time scales with attack speed, 0.9 s / 1.5 = 0.6 s, to one decimal.
        Assert.Equal(0.9f / 1.5f, levelUp, 1);
        Hold(0.5f, () => shadow.inputBank.skill2.PushState(false));

        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 6f), "BeetleBody");
        // Holds for three seconds with no stock left: Shadow must stay in the charge state, and on
        // release only one spear at 3x lands.
        Hold(3f, () => shadow.inputBank.skill2.PushState(true));
        Assert.Equal(0, secondary.stock);
        Assert.IsType<ChaosSpearCharge>(BodyState(shadow));
        Hold(0.3f, () => shadow.inputBank.skill2.PushState(false));
        Assert.Equal(new[] { 3f * shadow.damage }, Hits(enemy));
    }

    [Fact]
    public void UtilityBoostsInsteadOfChaosControlOnTheGroundOrWithTooLittleMeterAndBlinksFreeInChaosMode()
    {
        CharacterBody shadow = Shadow();
        BoostLogic boost = shadow.GetComponent<BoostLogic>();
        shadow.inputBank.moveVector = Vector3.forward;
        Hold(0.1f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<NewBoost>(BodyState(shadow));
        Hold(0.6f, () => shadow.inputBank.skill3.PushState(false));

        // With 45 meter an air press must boost rather than blink, spending some meter but leaving
        // 30 to 45.
        boost.boostMeter = 45f;
        Jump(shadow);
        Hold(0.1f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<NewBoost>(BodyState(shadow));
        Assert.InRange(boost.boostMeter, 30f, 45f);
        Hold(1f, () => shadow.inputBank.skill3.PushState(false));

        // In Chaos Mode with a full meter, the air press blinks for less than 1 meter.
        boost.boostMeter = 100f;
        EnterChaosMode(shadow);
        Jump(shadow);
        float meter = boost.boostMeter;
        Hold(0.05f, () => shadow.inputBank.skill3.PushState(true));
        Assert.IsType<ChaosControl>(BodyState(shadow));
        Assert.InRange(boost.boostMeter, meter - 1f, meter);
    }

    [Fact]
    public void InChaosModeTheHomingAttackTeleportsTwoAndAHalfMetresShortOfTheTarget()
    {
        CharacterBody shadow = Shadow();
        EnterChaosMode(shadow);
        CharacterBody enemy = Enemy(new Vector3(0f, 0f, 20f), "BeetleBody");
        Steps(0.2f);
        // Presses for at most 0.05 s, until the homing state starts; one more step then moves
        // Shadow.
        Hold(0.05f, () => shadow.inputBank.skill1.PushState(true), () => BodyState(shadow) is HomingAttack);
        EngineLoop.Step();
        Assert.IsType<HomingAttack>(BodyState(shadow));
        // With the enemy at 20 m, the teleport must end 17 to 18 m out, about 2.5 m short of it.
        Assert.InRange(shadow.transform.position.z, 17f, 18f);
    }

    /// <summary>
    /// Float comparer with an absolute tolerance for Assert.Equal on sequences; at 0.01, 2.005 and
    /// 2.0 compare equal.
    /// </summary>
    class Close(float tolerance) : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Mathf.Abs(a - b) < tolerance;
        /// <summary>
        /// The hash is constant because values within tolerance of each other must hash alike.
        /// </summary>
        public int GetHashCode(float f) => 0;
    }
}
