using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Model;
using App.Service;
using BattleScene.Logic;
using BattleScene.UI;
using UI.Module.Battle;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A battle round as RoundManager (src/BattleScene/Logic/RoundManager.cs) plays it: set up from the
// round's master rows (Round, RoundUnit, Unit, UnitEffect, UnitAttribute), its enemies spawned by
// EnemyCharacterCreator with their models from the battle preload's loaded assets, its start and
// clear shown by BattleEffectBattleState (SpriteStudio animations run by the frame loop), and ended
// by the round's own win condition. Models, sprites and animations are placeholder objects the
// engine stand-in makes; the header's round text is kept off screen.
public class BattleRunTests : System.IDisposable
{
    public BattleRunTests() { EngineLoop.Reset(); }
    public void Dispose() { EngineLoop.Reset(); }

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static void Serialized(object target, string field, object value)
    {
        target.GetType().GetField(field, Fields).SetValue(target, value);
    }

    /// The battle effect prefab's sprites (shadow, attribute chips...): placeholder art.
    static void PlaceholderArt(object target)
    {
        var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        foreach (var f in target.GetType().GetFields(Fields))
        {
            if (f.FieldType == typeof(Sprite)) f.SetValue(target, sprite);
            else if (f.FieldType == typeof(List<Sprite>)) f.SetValue(target, Enumerable.Repeat(sprite, 10).ToList());
        }
    }

    static Round OneEnemyRound(Round.WinCondition condition, int value = 0)
    {
        return new Round { id = 1, condition_type = (int)condition, condition_value = value,
            round_units = new[] { new RoundUnit { id = 1, round_unit_seq = 1, unit_id = 20, attribute = 2,
                health_rate = 10000, attack_rate = 10000, spawn_condition = (int)RoundUnit.SpawnCondition.Position } } };
    }

    /// Master rows, the battle preload's assets (placeholders for models and art) and the battle
    /// screen's modules, as BattlePreloadPackage and BattlePackage leave them for the battle.
    static RoundManager SetupBattle(Round round)
    {
        BattleMasterData.SetupBattleConstant();
        App.Data.Unit.InitFromArray(new[] { new Unit { id = 20, health = 100, attribute = 2 } });
        App.Data.UnitEffect.InitFromArray(new[] { new UnitEffect { unit_id = 20 } });
        App.Data.UnitAttribute.InitFromArray(new[] {
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.DamageRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 },
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.CriticalRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 } });

        EngineLoop.AddResource("Prefab/UI/Parts/BattleBG", EngineLoop.NewPrefab("BattleBG", typeof(BattleBG)));
        var plane = EngineLoop.NewPrefab("planeTrance", typeof(MeshFilter), typeof(MeshRenderer));
        plane.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        EngineLoop.AddResource("Prefab/UI/Parts/planeTrance", plane);
        var deck = new Deck { deck_id = 1, rider_ids = new int[0] };
        var start = new ResponseBattleStart { round_count = 1, round = round, supports = new Support[0] };
        Singleton<ResourceManager>.Instance.SetBatchAssetLoader(typeof(App.BattleBatchAssetLoader), new System.Collections.Hashtable {
            { "Deck", deck }, { "BattleStart", start }, { "EffectMap", new Dictionary<string, EffectObject>() } });
        var assets = Singleton<ResourceManager>.Instance.GetAssetLoader<App.BattleBatchAssetLoader>().GetBattleLoadedAssets();
        assets.AddCharacter(20, EngineLoop.NewPrefab("enemy20"));
        foreach (var name in new[] { "E_BattleClear", "battleFiled", "E_round_txt", "E_boss" })
            assets.AddEffect(name, EngineLoop.NewPrefab(name, typeof(Script_SpriteStudio_Root)));
        for (int i = 0; i < 10; i++) assets.AddTexture("round_num" + i, new Texture2D(4, 4));

        var ui = Singleton<BattleUIManager>.Instance;
        var screen = new GameObject("BattlePackage");
        var hidden = new GameObject("HeaderOffScreen");
        hidden.SetActive(false);
        var header = hidden.AddComponent<BattleHeaderModule>();
        var roundText = hidden.AddComponent<RoundText>();
        Serialized(roundText, "roundNow", new NumberText { numberText = new GameObject("now").AddComponent<Text>() });
        Serialized(roundText, "roundMax", new NumberText { numberText = new GameObject("max").AddComponent<Text>() });
        Serialized(header, "roundText", roundText);
        var footer = screen.AddComponent<BattleFooterModule>();
        Serialized(footer, "listRiderSlot", new List<BattleRiderSlotModule>());
        var effect = screen.AddComponent<BattleEffect>();
        PlaceholderArt(effect);
        var state = screen.AddComponent<BattleEffectBattleState>();
        Serialized(state, "spriteStudioRoot", new GameObject("SpriteStudioRoot"));
        bool ready = false;
        state.StartCoroutine(Then(state.Initialize(), () => ready = true));
        Assert.True(EngineLoop.RunUntil(() => ready, 10));
        ui.HeaderModule = header;
        ui.FooterModule = footer;
        ui.BattleEffect = effect;
        ui.EffectBattleState = state;
        return new RoundManager(start.round_count, state);
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, System.Action done)
    {
        yield return routine;
        done();
    }

    /// Any attacker: the hits here are fixed damage.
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

    static void Hit(Character target, int damage)
    {
        var context = new BattleDamageContext(new Striker(), BattleDamageContext.DamageType.Normal,
            BattleDamageContext.DamageCalcType.FixedDamge, damage, null, 0,
            BattleDamageContext.CriticalType.NoCritical, false, BattleDamageContext.KnockBackType.NoKnockBack,
            0, BattleDamageContext.AttributeType.OwnAttribute);
        context.CalcDamage(target);
        target.SetDamage(context);
    }

    static bool RunUntilRound(RoundManager rounds, RoundManager.RoundUpdateState state)
    {
        return EngineLoop.RunUntil(() => rounds.Update(EngineLoop.FrameSeconds) == state, 600);
    }

    [Fact]
    public void RoundOfDefeatEnemiesIsClearedWhenItsEnemiesFall()
    {
        var round = OneEnemyRound(Round.WinCondition.EnemiesDefeat);
        var rounds = SetupBattle(round);
        Assert.Equal(RoundManager.RoundUpdateState.Cleared, rounds.Update(0f));
        Assert.True(rounds.HasNextRound());

        rounds.SetNextRound(round, 0f);
        Assert.Equal(RoundManager.RoundUpdateState.WaitForStart, rounds.Update(0f));
        Assert.Equal(1, Singleton<BattleUserState>.Instance.CurrentRoundNum);
        Assert.Equal(1, Singleton<BattleUserState>.Instance.LesserEnemy);
        var enemy = Assert.Single(Singleton<BattleObjectList>.Instance.Find<EnemyCharacter>());
        Assert.True(RunUntilRound(rounds, RoundManager.RoundUpdateState.Running));

        Hit(enemy, 99);
        Assert.Equal(RoundManager.RoundUpdateState.Running, rounds.Update(0f));
        Hit(enemy, 1000);
        Assert.True(enemy.IsDefeat());
        Assert.True(RunUntilRound(rounds, RoundManager.RoundUpdateState.Cleared));
        Assert.False(rounds.HasNextRound());
        Assert.Equal(new[] { 1L }, Singleton<BattleUserState>.Instance.GetDefeatedEnemies());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void RoundOfTimeLimitIsClearedByTimeUpAndItsEnemiesRetreat()
    {
        var round = OneEnemyRound(Round.WinCondition.TimeLimit, 30);
        var rounds = SetupBattle(round);
        rounds.SetNextRound(round, 10f);
        var enemy = Assert.Single(Singleton<BattleObjectList>.Instance.Find<EnemyCharacter>());
        Assert.True(RunUntilRound(rounds, RoundManager.RoundUpdateState.Running));

        Singleton<BattleConditionNotifier>.Instance.NotifyTimeCallback(39f);
        Assert.Equal(RoundManager.RoundUpdateState.Running, rounds.Update(0f));
        Singleton<BattleConditionNotifier>.Instance.NotifyTimeCallback(41f);
        Assert.True(RunUntilRound(rounds, RoundManager.RoundUpdateState.Cleared));
        Assert.True(enemy.IsRetreated());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
