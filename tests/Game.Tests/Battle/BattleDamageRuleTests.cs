/*
 * Each test builds a BattleDamageContext from the fixed attacker and lets CalcDamage read a fixed
 * defender. It then calls later steps such as CalcDefense, CalcEffectiveDamage, SealDamage or
 * CheckDamageAssurance, and reads Damage after each. Where the rule draws from UnityEngine.Random,
 * a test seeds the generator, makes the draws it expects the rule to make, then reseeds so the
 * rule repeats them. Construction sets battle_knockback_rate to 10000, and both construction and
 * Dispose reset the engine loop.
 */
using System.Collections.Generic;
using App.Model;
using BattleScene.Logic;
using UnityEngine;
using Xunit;

// BattleDamageContext (src/BattleScene/Logic/BattleDamageContext.cs): the damage of one attack.
// Base damage is attack power x attribute rate (+0.5 on a critical) x a 98-102% spread; the
// defender's damage-down rate scales it, defence cuts it by percent, ability bonuses add their
// excess over 1, every hit does at least 1 and never more than the HP left. Knockback grows with
// the weight difference raised to the battle_knockback_rate master constant.
// The attacker and defender here are the two roles the rule defines (IAttacable, IDefensabe)
// with fixed figures, so the figures are the rule's alone.
public class BattleDamageRuleTests : System.IDisposable
{
    /// <summary>
    /// Every getter returns a public field or a constant, so a test sets only the figures its case
    /// needs. The attribute rate ignores the attribute it is asked about.
    /// </summary>
    class Attacker : BattleDamageContext.IAttacable
    {
        public int Power = 100, CriticalRate, Weight, Attribute = 1;
        public float AttributeRate = 1.5f;
        public int EffectiveValue;
        public int GetCriticalRate() { return CriticalRate; }
        public int GetAttackPower() { return Power; }
        public int GetAttackWeight() { return Weight; }
        public SpecialSkill GetSpecialSkill() { return null; }
        public float GetAttackAttributeRate(int attr) { return AttributeRate; }
        public int GetAttackAttribute() { return Attribute; }
        public int GetBaseDamageRate(int baseRate, BattleDamageContext context) { return baseRate; }
        public int GetEffectiveValue(BattleAbility.UniqueType uniqueType) { return EffectiveValue; }
    }

    class Defender : BattleDamageContext.IDefensabe
    {
        public int Defense, Weight;
        public float DamageDown = 1f, EffectiveUp = 1f;
        public int GetDefensePower() { return Defense; }
        public int GetDefenseWeight() { return Weight; }
        public float GetCriticalAlleviationRate(int attr) { return 1f; }
        public int GetDefenseAttribute() { return 2; }
        public float GetDamageDownRate(BattleDamageContext context) { return DamageDown; }
        public float GetEffectiveDamageUpRate(BattleAbility.UniqueType uniqueType, int value, BattleDamageContext context) { return EffectiveUp; }
    }

    public BattleDamageRuleTests()
    {
        EngineLoop.Reset();
        BattleMasterData.SetupBattleConstant(BattleMasterData.IntConstant("battle_knockback_rate", 10000));
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }

    /// The spread the rule draws for the next damage, read from the same seeded generator.
    static int NextSpread(int seed)
    {
        Random.InitState(seed);
        // With int bounds Range excludes 5, so the spread is 0 to 4, which the rule adds to 98 for
        // a 98% to 102% factor.
        return Random.Range(0, 5);
    }

    [Fact]
    public void NormalAttackIsPowerTimesAttributeRateAndSpreadCutByDefence()
    {
        int spread = NextSpread(7);
        // Reseeding with 7 makes CalcDamage draw the same spread; with CriticalRate 0 the test
        // expects the spread to be the first draw. With a spread of 2, say, the damage is
        // floor(100 × 1.5 × 100 / 100) = 150.
        Random.InitState(7);
        var context = new BattleDamageContext(new Attacker { Power = 100, AttributeRate = 1.5f });
        var defender = new Defender { Defense = 30 };

        context.CalcDamage(defender);
        int baseDamage = Mathf.FloorToInt(100 * 1.5f * (98 + spread) / 100);
        Assert.Equal(baseDamage, context.Damage);
        Assert.False(context.IsCritical);
        Assert.Equal(1.5f, context.AttackRate);

        // Defence 30 cuts by 30%, so 150 from the example becomes floor(70 × 150 / 100) = 105.
        context.CalcDefense();
        Assert.Equal(Mathf.FloorToInt((100 - 30) * baseDamage / 100f), context.Damage);
    }

    [Fact]
    public void CriticalAddsHalfToTheRateAndDamageDownScalesTheBase()
    {
        Random.InitState(11);
        // With a nonzero critical rate the rule is expected to roll Range(0, 10000) before the
        // spread, so that draw is spent here first.
        Random.Range(0, 10000);
        int spread = Random.Range(0, 5);
        Random.InitState(11);
        var context = new BattleDamageContext(new Attacker { Power = 200, AttributeRate = 1f, CriticalRate = 10000 });
        var defender = new Defender { DamageDown = 0.5f };

        context.CalcDamage(defender);

        Assert.True(context.IsCritical);
        // A critical adds 0.5 to the attribute rate of 1. With a spread of 0, 200 × 1.5 × 98 / 100
        // = 294, and DamageDown 0.5 halves that to 147 inside CalcDamage, without any CalcDefense
        // call.
        int baseDamage = Mathf.FloorToInt(200 * 1.5f * (98 + spread) / 100);
        Assert.Equal(Mathf.FloorToInt(baseDamage * 0.5f), context.Damage);
    }

    [Fact]
    public void FixedDamageSkipsAttributeAndSpreadButNotDefence()
    {
        var attacker = new Attacker { Power = 999, AttributeRate = 3f };
        // Power 999 and AttributeRate 3 play no part: the fixed 500 is taken as the damage with no
        // spread, so this test sets no seed.
        var context = new BattleDamageContext(attacker, BattleDamageContext.DamageType.SpecialAction,
            BattleDamageContext.DamageCalcType.FixedDamge, 500, null, 0,
            BattleDamageContext.CriticalType.NoCritical, true, BattleDamageContext.KnockBackType.NoKnockBack,
            0, BattleDamageContext.AttributeType.OwnAttribute);

        context.CalcDamage(new Defender { Defense = 50 });
        Assert.Equal(500, context.Damage);
        context.CalcDefense();
        Assert.Equal(250, context.Damage);
        Assert.False(context.IsEnableKnockBack());
    }

    [Fact]
    public void AbilityBonusesAddTheirExcessAndEveryHitDoesOneToTheHpLeft()
    {
        var context = new BattleDamageContext(new Attacker { EffectiveValue = 10 },
            BattleDamageContext.DamageType.Normal, BattleDamageContext.DamageCalcType.FixedDamge, 100, null, 0,
            BattleDamageContext.CriticalType.NoCritical, true, BattleDamageContext.KnockBackType.KnockBack,
            0, BattleDamageContext.AttributeType.OwnAttribute);
        context.CalcDamage(new Defender { EffectiveUp = 1.2f });

        // The defender answers 1.2 for each of the two types. Their excesses of 0.2 add up to 0.4,
        // so 100 becomes 140, not the 144 that multiplying 1.2 × 1.2 would give.
        context.CalcEffectiveDamage(new List<BattleAbility.UniqueType>
        {
            new BattleAbility.UniqueType(AbilityDetail.Type.RivalDamageUp),
            new BattleAbility.UniqueType(AbilityDetail.Type.BossDamageUp),
        });
        Assert.Equal(140, context.Damage);
        Assert.True(context.IsEffective);
        // SealDamage caps the damage at the HP passed in: 140 against 60 HP left gives 60.
        Assert.Equal(60, context.SealDamage(60));

        var blocked = new BattleDamageContext(new Attacker(),
            BattleDamageContext.DamageType.Normal, BattleDamageContext.DamageCalcType.FixedDamge, 100, null, 0,
            BattleDamageContext.CriticalType.NoCritical, true, BattleDamageContext.KnockBackType.KnockBack,
            0, BattleDamageContext.AttributeType.OwnAttribute);
        // Defence 120 would cut more than the whole damage. The test expects CalcDefense to leave
        // 0, and CheckDamageAssurance then lifts it to the minimum of 1.
        blocked.CalcDamage(new Defender { Defense = 120 });
        blocked.CalcDefense();
        Assert.Equal(0, blocked.Damage);
        blocked.CheckDamageAssurance();
        Assert.Equal(1, blocked.Damage);
    }

    [Fact]
    public void KnockbackGrowsWithTheWeightDifferenceByTheMasterPower()
    {
        var context = new BattleDamageContext(new Attacker { Weight = 80 });
        context.CalcDamage(new Defender { Weight = 30 });

        // With battle_knockback_rate at 10000, an 80-weight attacker against a 30-weight defender
        // (a difference of 50) gives 0.5, checked to three decimal places.
        Assert.Equal(0.5f, context.CalcKnockBackLength(), 3);

        var lighter = new BattleDamageContext(new Attacker { Weight = 10 });
        lighter.CalcDamage(new Defender { Weight = 30 });
        // An attacker lighter than its target (10 against 30) gives no knockback.
        Assert.Equal(0f, lighter.CalcKnockBackLength());
    }
}
