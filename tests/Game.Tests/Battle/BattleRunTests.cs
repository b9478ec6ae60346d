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
// by the round's own win condition. Then the whole battle as BattleManager runs it, set up as
// BattlePackage does (Initialize, Start, Update each frame) with a one-rider deck whose leader the
// start effect summons: won when its last round is cleared, lost when its time limit passes.
// Models, sprites, animations and the screen's prefab parts are placeholder objects the engine
// stand-in makes; the header is kept off screen.
public class BattleRunTests : System.IDisposable
{
    readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "battle-run-" + System.Guid.NewGuid().ToString("N"));

    public BattleRunTests() { EngineLoop.Reset(root); }

    public void Dispose()
    {
        // The carrier's view is kept statically between rounds; a battle's end lets it go.
        UserCarrier.DestroyBattleCarrier();
        EngineLoop.Reset();
        UserData.Unit.Initialize(new List<UserRider>());
        try { System.IO.Directory.Delete(root, true); } catch (System.IO.IOException) { }
    }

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

    /// The prefab's parts a screen module holds (texts, buttons, images, child objects...):
    /// blank placeholders made under the holder for each serialized field left empty, and the
    /// same for their own parts, to the given depth.
    static void PlaceholderParts(object target, GameObject holder, int depth)
    {
        for (var type = target.GetType(); type != null && type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
        foreach (var f in type.GetFields(Fields | BindingFlags.DeclaredOnly))
        {
            if (f.IsInitOnly || f.IsStatic || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
            var value = f.GetValue(target);
            if (value != null && !(value is Object && (Object)value == null)) continue;
            var ft = f.FieldType;
            if (ft == typeof(Sprite) || ft == typeof(List<Sprite>)) { PlaceholderArt(target); continue; }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(target, System.Activator.CreateInstance(ft)); continue; }
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(MonoBehaviour)) continue;
                var part = new GameObject(f.Name, typeof(RectTransform));
                part.transform.SetParent(holder.transform);
                if (ft == typeof(GameObject)) { f.SetValue(target, part); continue; }
                var c = typeof(Transform).IsAssignableFrom(ft) ? part.transform : part.AddComponent(ft);
                f.SetValue(target, c);
                // The SpriteStudio animation an attach controller would load: a blank one.
                if (c is BattleSSAttachController)
                    typeof(BattleSSAttachController).GetProperty("TargetSSRoot").SetValue(c, part.AddComponent<Script_SpriteStudio_Root>());
                if (depth > 0) PlaceholderParts(c, part, depth - 1);
            }
            else if (ft.IsClass && ft.IsDefined(typeof(System.SerializableAttribute), false) && ft.GetConstructor(System.Type.EmptyTypes) != null
                && !ft.IsGenericType && !ft.IsArray && ft != typeof(string) && depth > 0)
            {
                var o = System.Activator.CreateInstance(ft);
                f.SetValue(target, o);
                PlaceholderParts(o, holder, depth - 1);
            }
        }
    }

    /// An effect prefab's own camera, moved by a camera animation whose locator it follows.
    static Effect.CameraAnimation EffectCamera(GameObject effect)
    {
        var camera = new GameObject("EffectCamera");
        camera.transform.SetParent(effect.transform);
        camera.AddComponent<Camera>();
        var cameraAnimation = camera.AddComponent<Effect.CameraAnimation>();
        cameraAnimation.cameraAnimation = new GameObject("CameraAnim");
        cameraAnimation.cameraAnimation.transform.SetParent(effect.transform);
        new GameObject("Locator").transform.SetParent(cameraAnimation.cameraAnimation.transform);
        return cameraAnimation;
    }

    static GameObject PlaceholderPrefab(string name, System.Type component)
    {
        var prefab = EngineLoop.NewPrefab(name, typeof(RectTransform), component);
        PlaceholderParts(prefab.GetComponent(component), prefab, 2);
        return prefab;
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
        var start = SetupScreen(round, new Deck { deck_id = 1, rider_ids = new int[0] });
        return new RoundManager(start.round_count, Singleton<BattleUIManager>.Instance.EffectBattleState);
    }

    /// The battle as BattlePackage starts it: a deck of one rider (unit 10, its leader), the
    /// round's screen with what BattleManager adds to it, then BattleManager.Initialize.
    static BattleManager SetupBattleManager(Round round, App.Model.Battle battle)
    {
        App.Data.Growth.InitFromArray(new[] { new Growth { id = 0, level = 1 } });
        App.Data.Boost.InitFromArray(new[] { new Boost { id = 1, step = 1, summon_point = 10, attack = 10000, health = 10000 } });
        UserData.Unit.Initialize(new List<UserRider> { new UserRider { id = 1, unit_id = 10, level = 1, emblem_ids = new int[0] } });
        var deck = new Deck { deck_id = 1, leader_id = 1, rider_ids = new[] { 1 } };
        var start = SetupScreen(round, deck);
        SetupBattleScreen(deck);
        var manager = new BattleManager(new User { level = 1 }, deck);
        manager.Initialize(new Stage(), battle, start);
        return manager;
    }

    static ResponseBattleStart SetupScreen(Round round, Deck deck)
    {
        BattleMasterData.SetupBattleConstant();
        App.Data.Unit.InitFromArray(new[] { new Unit { id = 20, health = 100, attribute = 2 },
            new Unit { id = 10, health = 100, attack = 1000, attribute = 2, boost_id = 1, concurrent_attack = 1 } });
        App.Data.UnitEffect.InitFromArray(new[] { new UnitEffect { unit_id = 20 } });
        App.Data.UnitAttribute.InitFromArray(new[] {
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.DamageRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 },
            new UnitAttribute { id = 2, vs_type = (int)UnitAttribute.UnitAttributeType.CriticalRate, vs_attribute_1 = 10000, vs_attribute_2 = 10000 } });

        EngineLoop.AddResource("Prefab/UI/Parts/BattleBG", EngineLoop.NewPrefab("BattleBG", typeof(BattleBG)));
        var plane = EngineLoop.NewPrefab("planeTrance", typeof(MeshFilter), typeof(MeshRenderer));
        plane.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        EngineLoop.AddResource("Prefab/UI/Parts/planeTrance", plane);
        var start = new ResponseBattleStart { round_count = 1, round = round, supports = new Support[0] };
        Singleton<ResourceManager>.Instance.SetBatchAssetLoader(typeof(App.BattleBatchAssetLoader), new System.Collections.Hashtable {
            { "Deck", deck }, { "BattleStart", start }, { "EffectMap", new Dictionary<string, EffectObject>() } });
        var assets = Singleton<ResourceManager>.Instance.GetAssetLoader<App.BattleBatchAssetLoader>().GetBattleLoadedAssets();
        assets.AddCharacter(20, EngineLoop.NewPrefab("enemy20"));
        assets.BgmCueName = "quest_bgm";
        foreach (var name in new[] { "E_BattleClear", "battleFiled", "E_round_txt", "E_boss" })
            assets.AddEffect(name, EngineLoop.NewPrefab(name, typeof(Script_SpriteStudio_Root)));
        for (int i = 0; i < 10; i++) assets.AddTexture("round_num" + i, new Texture2D(4, 4));

        // The game's manager object, there but not booted (the boot is StartTests' part).
        var manager = new GameObject("GameManager");
        manager.SetActive(false);
        typeof(Singleton<GameManager>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, manager.AddComponent<GameManager>());
        // The scene's 3D camera, which the battle UI manager takes up when it wakes.
        var camera = new GameObject("Main3DCamera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<BattleCamera>();
        var ui = Singleton<BattleUIManager>.Instance;
        var screen = new GameObject("BattlePackage", typeof(RectTransform));
        ui.BattlePackageObj = screen;
        var hidden = new GameObject("HeaderOffScreen");
        hidden.SetActive(false);
        var header = hidden.AddComponent<BattleHeaderModule>();
        var roundText = hidden.AddComponent<RoundText>();
        Serialized(roundText, "roundNow", new NumberText { numberText = new GameObject("now").AddComponent<Text>() });
        Serialized(roundText, "roundMax", new NumberText { numberText = new GameObject("max").AddComponent<Text>() });
        Serialized(header, "roundText", roundText);
        PlaceholderParts(header, hidden, 2);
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
        return start;
    }

    /// What a whole battle adds to the round's screen: the carrier and rider models, the preloaded
    /// effects and camera/carrier clips (blank, one second long), the sound manager, the start and
    /// clear effects with their cameras, the gauges and damage numbers, the footer's rider slot
    /// (its card animations) and radar, the header's support button. Placeholder objects.
    static void SetupBattleScreen(Deck deck)
    {
        var loaded = Singleton<ResourceManager>.Instance.GetAssetLoader<App.BattleBatchAssetLoader>().GetBattleLoadedAssets();
        loaded.SetCarrier(EngineLoop.NewPrefab("carrier"));
        loaded.AddCharacter(10, EngineLoop.NewPrefab("rider10"));
        loaded.AddEffect(App.BattleBatchAssetLoader.GetPreloadEffectId(App.BattleBatchAssetLoader.PreloadEffectKey.RiderAppear), EngineLoop.NewPrefab("rider_appear", typeof(App.View.RiderAppearTarget)));
        loaded.AddEffect(App.BattleBatchAssetLoader.GetPreloadEffectId(App.BattleBatchAssetLoader.PreloadEffectKey.BaseDestruction), EngineLoop.NewPrefab("base_destruction"));
        // The game's sound manager, from its prefab: the CRIWARE initializer and the SE/BGM sources.
        var sound = EngineLoop.NewPrefab("SoundManager", typeof(App.SoundManager));
        var soundManager = sound.GetComponent<App.SoundManager>();
        soundManager.criWareInitializer = EngineLoop.NewPrefab("CriWareLibraryInitializer", typeof(CriWareInitializer)).GetComponent<CriWareInitializer>();
        soundManager.criWareErrorHandler = EngineLoop.NewPrefab("CriWareErrorHandler");
        foreach (var source in new[] { "seSource", "bgmSource" })
        {
            var holder = new GameObject(source);
            holder.transform.SetParent(sound.transform);
            typeof(App.SoundManager).GetField(source).SetValue(soundManager, holder.AddComponent<CriAtomSource>());
        }
        Object.Instantiate(sound);

        Singleton<BattleSaveDataController>.Instance.Reset();
        var combo = new GameObject("BattleComboButton").AddComponent<BattleComboButton>();
        Singleton<BattleUIManager>.Instance.BattleComboButton = combo;
        foreach (App.BattleBatchAssetLoader.PreloadAnimationClipKey key in System.Enum.GetValues(typeof(App.BattleBatchAssetLoader.PreloadAnimationClipKey)))
        {
            var id = App.BattleBatchAssetLoader.GetPreloadAnimationClipId(key);
            loaded.AddAnimationClip(id, new AnimationClip { name = id, length = 1f });
        }

        var start = EngineLoop.NewPrefab("E_BattleStart", typeof(BattleEffectBattleStart), typeof(Effect.CarrierAnimation));
        var startEffect = start.GetComponent<BattleEffectBattleStart>();
        var cameraAnimation = EffectCamera(start);
        Serialized(startEffect, "battleStartCameraObj", cameraAnimation.gameObject);
        Serialized(startEffect, "cameraAnimation", cameraAnimation);
        Serialized(startEffect, "carrierAnimation", start.GetComponent<Effect.CarrierAnimation>());
        var effect = Singleton<BattleUIManager>.Instance.BattleEffect;
        Serialized(effect, "prefabEffectBattleStart", start);
        Serialized(effect, "prefabHpGauge", PlaceholderPrefab("HpGauge", typeof(UIBattleHpGauge)));
        var number = PlaceholderPrefab("Number", typeof(UIBattleNumber));
        ((Text)typeof(UIBattleNumber).GetField("numText", Fields).GetValue(number.GetComponent<UIBattleNumber>())).gameObject.AddComponent<Outline>();
        Serialized(effect, "prefabNumber", number);
        Serialized(effect, "prefabSpActionGauge", PlaceholderPrefab("SpActionGauge", typeof(UIBattleSpActionGauge)));
        var clear = EngineLoop.NewPrefab("E_BattleClearEffect", typeof(RectTransform), typeof(BattleEffectBattleClear));
        var clearCamera = EffectCamera(clear);
        Serialized(clear.GetComponent<BattleEffectBattleClear>(), "battleClearCamera", clearCamera.gameObject);
        Serialized(clear.GetComponent<BattleEffectBattleClear>(), "cameraAnimation", clearCamera);
        PlaceholderParts(clear.GetComponent<BattleEffectBattleClear>(), clear, 2);
        Serialized(effect, "prefabEffectBattleClear", clear);
        Serialized(effect, "prefabLevelUpParam", PlaceholderPrefab("LevelUpParam", typeof(BattleEffectLevelUpParam)));
        PlaceholderParts(effect, effect.gameObject, 1);
        var footer = Singleton<BattleUIManager>.Instance.FooterModule;
        var slots = new GameObject("FooterParts");
        slots.SetActive(false);
        // The card animation prefab's group roots hold their named images.
        var card = PlaceholderPrefab("cardAnimation", typeof(BattleCardAnimation));
        foreach (var group in typeof(BattleCardAnimation).GetNestedTypes(BindingFlags.NonPublic).Where(t => t.Name.EndsWith("Animation")))
        {
            var names = (System.Collections.IDictionary)group.GetFields(BindingFlags.Static | BindingFlags.NonPublic).First(f => f.Name.EndsWith("ObjectNames")).GetValue(null);
            var holder = (GameObject)typeof(BattleCardAnimation).GetField(group.Name.Replace("Animation", "GroupRoot"), Fields).GetValue(card.GetComponent<BattleCardAnimation>());
            foreach (string name in names.Values)
                new GameObject(name, typeof(RectTransform)).transform.SetParent(holder.transform);
            foreach (Transform child in holder.transform) child.gameObject.AddComponent<Image>();
        }
        loaded.CardAnimation = card;
        // The card light-up prefab's roots hold their named images.
        var sync = PlaceholderPrefab("cardAnimationSync", typeof(BattleCardAnimationSync));
        foreach (var root in new[] { "CardReadyLoopRoot:LightFrame", "DangerRoot:LightFrame,DangerFlash,DangerLight", "SetupRoot:SpecialAttack,SpecialAttackPointer",
            "ExTypeRoot:LightFrame,Highlight", "GaugeLevelLowRoot:MatOrb", "GaugeLevelHighRoot:OrbRed", "GaugeLevelMaxRoot:OrbRed,Light,Particle" })
        {
            var parts = root.Split(':');
            var holder = (GameObject)typeof(BattleCardAnimationSync).GetField(parts[0], Fields).GetValue(sync.GetComponent<BattleCardAnimationSync>());
            foreach (var name in parts[1].Split(','))
                new GameObject(name, typeof(RectTransform)).transform.SetParent(holder.transform);
            foreach (Transform child in holder.transform) child.gameObject.AddComponent<Image>();
        }
        loaded.CardAnimationSync = sync;
        loaded.AddEffect("rider_slot_logo", EngineLoop.NewPrefab("rider_slot_logo", typeof(Script_SpriteStudio_Root)));
        var slotPrefab = EngineLoop.NewPrefab("RiderSlot", typeof(RectTransform), typeof(BattleSSAttachController));
        Serialized(slotPrefab.GetComponent<BattleSSAttachController>(), "TargetPrefabName", "rider_slot_logo");
        PlaceholderParts(slotPrefab.AddComponent<BattleRiderSlotModule>(), slotPrefab, 2);
        var slot = Object.Instantiate(slotPrefab, footer.transform).GetComponent<BattleRiderSlotModule>();
        Serialized(footer, "listRiderSlot", new List<BattleRiderSlotModule> { slot });
        var radar = new GameObject("Radar", typeof(RectTransform));
        radar.transform.SetParent(footer.transform);
        Serialized(footer, "uiBattleRadar", radar.AddComponent<UIBattleRadar>());
        Serialized(footer.GetUIBattleRadar(), "prefabUIBattleRadarIcon", PlaceholderPrefab("RadarIcon", typeof(UIBattleRadarIcon)));
        PlaceholderParts(footer, slots, 2);
        footer.SetDeckData(deck);
        // The header's SpriteStudio button starts its animation on its first frame.
        var header = Singleton<BattleUIManager>.Instance.HeaderModule;
        var support = (DeckSupportButton)header.GetType().GetField("supportButton", Fields).GetValue(header);
        Serialized(support, "attachController", null);
        support.goSSAnimSupportButton = new GameObject("SupportButtonSS", typeof(Script_SpriteStudio_Root));
        support.Update();
    }

    static object StateOf(BattleManager manager)
    {
        return typeof(BattleManager).GetField("state", Fields).GetValue(manager).ToString();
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

    [Fact]
    public void BattleIsLostWhenItsTimeLimitPasses()
    {
        // An enemy the leader cannot bring down in the time given.
        var round = OneEnemyRound(Round.WinCondition.EnemiesDefeat);
        round.round_units[0].health_rate = 100000000;
        var manager = SetupBattleManager(round,
            new App.Model.Battle { id = 1, lose_condition = (int)App.Model.Battle.LoseCondition.TimeLimit, time_limit = 30 });
        manager.Start();
        Assert.True(EngineLoop.RunUntil(() => { manager.Update(); return (string)StateOf(manager) == "Round"; }, 600));
        Assert.True(EngineLoop.RunUntil(() => { manager.Update(); return (string)StateOf(manager) != "Round"; }, 6000));

        Assert.Equal("Lose", StateOf(manager));
        Assert.Equal(App.Service.BattleService.BattleLoseReason.TimeUp, typeof(BattleManager).GetField("loseReason", Fields).GetValue(manager));
        Assert.InRange(Singleton<BattleUserState>.Instance.RealTotalTime, 30f, 31f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BattleIsWonWhenItsLastRoundIsCleared()
    {
        var manager = SetupBattleManager(OneEnemyRound(Round.WinCondition.EnemiesDefeat), new App.Model.Battle { id = 1 });
        manager.Start();
        Assert.True(EngineLoop.RunUntil(() => { manager.Update(); return (string)StateOf(manager) == "Round"; }, 600));
        var enemy = Assert.Single(Singleton<BattleObjectList>.Instance.Find<EnemyCharacter>());
        var leader = Assert.Single(Singleton<BattleObjectList>.Instance.Find<UserCharacter>());
        Assert.True(EngineLoop.RunUntil(() => { manager.Update(); return (string)StateOf(manager) == "Clear"; }, 6000));

        Assert.True(enemy.IsDefeat());
        Assert.False(leader.IsDefeat());
        var userState = Singleton<BattleUserState>.Instance;
        Assert.Equal(userState.Constant.RoundNum, userState.CurrentRoundNum);
        Assert.Equal(new[] { 1L }, userState.GetDefeatedEnemies());
        Assert.True(Singleton<BattleUIManager>.Instance.BattleEffect.GetEffectBattleClear().IsPlaying);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
