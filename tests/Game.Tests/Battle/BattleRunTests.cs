using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Model;
using App.Service;
using BattleScene.Logic;
using BattleScene.UI;
using HostStandIn;
using UnityEngine;
using Xunit;

// A battle round as RoundManager (src/BattleScene/Logic/RoundManager.cs) plays it: set up from the
// round's master rows (Round, RoundUnit, Unit, UnitEffect, UnitAttribute), its enemies spawned by
// EnemyCharacterCreator with their models from the battle preload's loaded assets, its start and
// clear shown by BattleEffectBattleState (SpriteStudio animations run by the frame loop), and ended
// by the round's own win condition: a time-limit round, which the quest stages do not hold. The
// battle from the sortie (its rounds, win and defeat) is Jobs/QuestBattleTests'.
// The program is booted as the host starts it (the battle's user is the one the boot loads), and
// SceneManager adds the Battle package from its prefab: the package's modules and their parts are the
// engine stand-in's blank placeholders, built by BattlePackage.OnCreate as on a device.
public class BattleRunTests : System.IDisposable
{
    readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "battle-run-" + System.Guid.NewGuid().ToString("N"));
    readonly RuntimePlatform platform = Application.platform;
    readonly int bootExceptions;

    public BattleRunTests()
    {
        Sollevik.SollevikNative.Reset();
        Sollevik.Service.Initialize();
        HostStart.Log = s => { };
        HostStart.StallFrames = 60;
        HostStart.Begin(root);
        Assert.True(HostStart.Run(3000));
        bootExceptions = EngineLoop.Exceptions.Count;
    }

    public void Dispose()
    {
        // The carrier's view is kept statically between rounds; a battle's end lets it go.
        UserCarrier.DestroyBattleCarrier();
        EngineLoop.Reset();
        UserData.Unit.Initialize(new List<UserRider>());
        Application.platform = platform;
        HostStart.Log = System.Console.WriteLine;
        try { System.IO.Directory.Delete(root, true); } catch (System.IO.IOException) { }
    }

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static Round OneEnemyRound(Round.WinCondition condition, int value = 0)
    {
        return new Round { id = 1, condition_type = (int)condition, condition_value = value,
            round_units = new[] { new RoundUnit { id = 1, round_unit_seq = 1, unit_id = 20, attribute = 2,
                health_rate = 10000, attack_rate = 10000, spawn_condition = (int)RoundUnit.SpawnCondition.Position } } };
    }

    /// The battle of one round, opened and not started; the round tests play its rounds with a
    /// RoundManager of their own, on the package's battle state effect.
    static RoundManager SetupBattle(Round round)
    {
        OpenBattle(round, new App.Model.Battle { id = 1 });
        return new RoundManager(1, Singleton<BattleUIManager>.Instance.EffectBattleState);
    }

    /// A deck of one rider (unit 10, its leader), master rows, the battle's Unity scene, the battle
    /// preload's assets, then the Battle package as SceneManager opens it after the preload:
    /// AddPackage, then OnCreate with the scene parameters BattlePreloadPackage passes.
    static BattlePackage OpenBattle(Round round, App.Model.Battle battle)
    {
        BattleMasterData.SetupBattleConstant();
        App.Data.Growth.InitFromArray(new[] { new Growth { id = 0, level = 1 } });
        App.Data.Boost.InitFromArray(new[] { new Boost { id = 1, step = 1, summon_point = 10, attack = 10000, health = 10000 } });
        UserData.Unit.Initialize(new List<UserRider> { new UserRider { id = 1, unit_id = 10, level = 1, emblem_ids = new int[0] } });
        var deck = new Deck { deck_id = 1, leader_id = 1, rider_ids = new[] { 1 } };
        App.Data.Unit.InitFromArray(new[] { new Unit { id = 20, health = 100, attribute = 2 },
            new Unit { id = 10, health = 100, attack = 1000, attribute = 2, boost_id = 1, concurrent_attack = 1 } });
        App.Data.UnitEffect.InitFromArray(new[] { new UnitEffect { unit_id = 20 } });
        App.Data.UnitAttribute.InitFromArray(new[] {
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.DamageRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 },
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.CriticalRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 } });

        // The battle's Unity scene, loaded as SceneManager loads it for the package: not written, the
        // engine stand-in makes it blank, with the main camera that the battle's camera rig is on.
        var unityScene = SceneTable.GetUnitySceneName(SceneLabel.Battle);
        UnityEngine.SceneManagement.SceneManager.LoadScene(unityScene);
        Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == unityScene, 10));

        var start = new ResponseBattleStart { round_count = 1, round = round, supports = new Support[0] };
        var scene = new System.Collections.Hashtable { { "Stage", new Stage() }, { "Battle", battle }, { "Deck", deck },
            { "BattleStart", start }, { "EffectMap", new Dictionary<string, EffectObject>() } };
        Preload(scene);

        var scenes = Singleton<SceneManager>.Instance;
        typeof(SceneManager).GetMethod("AddPackage", Fields).Invoke(scenes, new object[] { "Battle" });
        var package = Assert.IsType<BattlePackage>(scenes.GetPackageScript("Battle"));
        bool created = false;
        scenes.StartCoroutine(Then(package.OnCreate(scene), () => created = true));
        Assert.True(EngineLoop.RunUntil(() => created, 600));
        return package;
    }

    /// The battle preload (BattleBatchAssetLoader, which LoadingDataModule runs after
    /// BattlePreloadPackage, before the package opens) lists the battle's assets; its Resources
    /// prefabs are the engine stand-in's placeholders. The ones it fetches from asset bundles
    /// (models, effects, clips, round digits, the BGM) are not fetched here: blank placeholders are
    /// put in their place.
    static void Preload(System.Collections.Hashtable scene)
    {
        // BattlePreloadPackage starts the battle's save data afresh.
        Singleton<BattleSaveDataController>.Instance.Reset();
        Singleton<ResourceManager>.Instance.SetBatchAssetLoader(typeof(App.BattleBatchAssetLoader), scene);
        var loaded = Singleton<ResourceManager>.Instance.GetAssetLoader<App.BattleBatchAssetLoader>().GetBattleLoadedAssets();
        loaded.AddCharacter(20, Blank<GameObject>("enemy20"));
        loaded.AddCharacter(10, Blank<GameObject>("rider10"));
        loaded.SetCarrier(Blank<GameObject>("rid_carrier"));
        loaded.BgmCueName = "quest_bgm";
        foreach (var name in new[] { "E_BattleClear", "battleFiled", "E_round_txt", "E_boss",
            App.BattleBatchAssetLoader.GetPreloadEffectId(App.BattleBatchAssetLoader.PreloadEffectKey.RiderAppear),
            App.BattleBatchAssetLoader.GetPreloadEffectId(App.BattleBatchAssetLoader.PreloadEffectKey.BaseDestruction) })
            loaded.AddEffect(name, Blank<GameObject>(name));
        foreach (App.BattleBatchAssetLoader.PreloadAnimationClipKey key in System.Enum.GetValues(typeof(App.BattleBatchAssetLoader.PreloadAnimationClipKey)))
        {
            var id = App.BattleBatchAssetLoader.GetPreloadAnimationClipId(key);
            loaded.AddAnimationClip(id, Blank<AnimationClip>(id));
        }
        for (int i = 0; i < 10; i++) loaded.AddTexture("round_num" + i, Blank<Texture2D>("round_num" + i));
    }

    static T Blank<T>(string name) where T : Object
    {
        return (T)Placeholders.Make(typeof(T), name, "the battle preload's asset '" + name + "'");
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, System.Action done)
    {
        yield return routine;
        done();
    }

    static bool RunUntilRound(RoundManager rounds, RoundManager.RoundUpdateState state)
    {
        return EngineLoop.RunUntil(() => rounds.Update(EngineLoop.FrameSeconds) == state, 600);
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
        Assert.Empty(EngineLoop.Exceptions.Skip(bootExceptions));
    }

    [Fact]
    public void ARoundClearedWithNoRiderOutPutsTheCarrierBackOnTheStartLine()
    {
        var package = OpenBattle(OneEnemyRound(Round.WinCondition.TimeLimit, 30), new App.Model.Battle { id = 1 });
        var battle = typeof(BattlePackage).GetField("battleManager", Fields).GetValue(package);
        var riders = (UserCharacterManager)typeof(BattleManager).GetField("characterManager", Fields).GetValue(battle);

        // The battle is opened, not started: no rider has come out.
        riders.OnRoundClearReset(BattleConditionNotifier.BattleConditionType.RoundCleared, 1);
        Assert.Equal(0f, riders.GetUserCarrier().GetPos().x);
    }
}
