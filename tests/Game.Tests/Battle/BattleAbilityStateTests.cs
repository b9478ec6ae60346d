using App.Model;
using BattleScene.Logic;
using UnityEngine;
using Xunit;

// BattleAbilityList (src/BattleScene/Logic/BattleAbilityList.cs) with Character's buff table: an
// ability whose condition is "HP at or below n%" and whose term is "while the condition holds"
// is switched on by the hit that crosses the line, raises the stat the character reads through
// AddBufValue, and is switched off again when a heal lifts the HP back over the line. Once the
// ability is removed, a hit that crosses the line no longer switches it on.
public class BattleAbilityStateTests : System.IDisposable
{
    /// A fighter as Character builds it from its unit row (the concrete fighters also need a
    /// 3D model, which plays no part in abilities); it starts at full HP.
    class Fighter : Character
    {
        public Fighter(Unit unit) : base(unit) { ResetHp(); }
    }

    /// Any attacker: the hits here are fixed damage, so only the target's side counts.
    class Striker : BattleDamageContext.IAttacable
    {
        public int GetCriticalRate() { return 0; }
        public int GetAttackPower() { return 0; }
        public int GetAttackWeight() { return 0; }
        public SpecialSkill GetSpecialSkill() { return null; }
        public float GetAttackAttributeRate(int attr) { return 1f; }
        public int GetAttackAttribute() { return 0; }
        public int GetBaseDamageRate(int baseRate, BattleDamageContext context) { return baseRate; }
        public int GetEffectiveValue(BattleAbility.UniqueType uniqueType) { return 0; }
    }

    public BattleAbilityStateTests()
    {
        EngineLoop.Reset();
        BattleMasterData.SetupBattleConstant();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }

    static void Hit(Fighter target, int damage)
    {
        var context = new BattleDamageContext(new Striker(), BattleDamageContext.DamageType.Normal,
            BattleDamageContext.DamageCalcType.FixedDamge, damage, null, 0,
            BattleDamageContext.CriticalType.NoCritical, false, BattleDamageContext.KnockBackType.NoKnockBack,
            0, BattleDamageContext.AttributeType.OwnAttribute);
        context.CalcDamage(target);
        target.SetDamage(context);
    }

    /// <summary>Attack up by 50% while HP is at or below 30%.</summary>
    static AbilityDetail LowHpAttackUp()
    {
        return new AbilityDetail
        {
            id = 501, level = 1, type = (int)AbilityDetail.Type.AttackUp, value_1 = 50,
            condition_type = (int)AbilityDetail.ConditionType.LessHpRate, condition_value = 30,
            term_type = (int)AbilityDetail.TermType.InCondition,
            target_type = (int)AbilityDetail.TargetType.Self,
        };
    }

    [Fact]
    public void LowHpAbilityRaisesAttackWhileHpStaysUnderItsLine()
    {
        var fighter = new Fighter(new Unit { id = 1, health = 1000, attribute = 1 });
        var abilities = Singleton<BattleAbilityList>.Instance;
        var attackUp = new BattleAbility.UniqueType(AbilityDetail.Type.AttackUp);
        var detail = LowHpAttackUp();
        var ability = abilities.AddAbility(new UnitAbilityOwner(fighter), detail, fighter);
        abilities.CheckAbilities();
        Assert.False(ability.IsActive);
        Assert.Equal(100, fighter.AddBufValue(attackUp, 100));

        Hit(fighter, 600);
        abilities.CheckAbilities();
        Assert.Equal(400, fighter.GetHp());
        Assert.False(ability.IsActive);
        Assert.Equal(100, fighter.AddBufValue(attackUp, 100));

        Hit(fighter, 200);
        abilities.CheckAbilities();
        Assert.True(ability.IsActive);
        Assert.Equal(150, fighter.AddBufValue(attackUp, 100));
        Assert.True(fighter.IsBufState(AbilityDetail.BufType.Buf));

        fighter.GainHeal(500, null);
        abilities.CheckAbilities();
        Assert.Equal(700, fighter.GetHp());
        Assert.Equal(100, fighter.AddBufValue(attackUp, 100));
        Assert.False(fighter.IsBufState(AbilityDetail.BufType.Buf));
    }

    [Fact]
    public void RemovedLowHpAbilityIsNotSwitchedOnByALaterHit()
    {
        var fighter = new Fighter(new Unit { id = 1, health = 1000, attribute = 1 });
        var abilities = Singleton<BattleAbilityList>.Instance;
        var attackUp = new BattleAbility.UniqueType(AbilityDetail.Type.AttackUp);
        // HP at or below 30%, and still standing (at least 1 HP).
        var detail = LowHpAttackUp();
        detail.additional_condition_type = (int)AbilityDetail.ConditionType.MoreHpValue;
        detail.additional_condition_value = 1;
        var ability = abilities.AddAbility(new UnitAbilityOwner(fighter), detail, fighter);
        abilities.CheckAbilities();
        abilities.RemoveAbility();

        Hit(fighter, 800);
        abilities.CheckAbilities();
        Assert.Equal(200, fighter.GetHp());
        Assert.False(ability.IsActive);
        Assert.Equal(100, fighter.AddBufValue(attackUp, 100));
    }
}
