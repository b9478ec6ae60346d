/*
 * Prepares a battle before the battle scene opens, either by starting a new one through the battle
 * start API or by resuming from a saved battle file. OnCreate picks the path by whether a save
 * file validates and loads, and both paths fill nextSceneParams with the stage, battle, deck,
 * start response and preloaded effect objects. The class also serves as the save data reader and
 * writer, so the controller's Write(this) and Read(this) calls copy nextBattle, stageId, deckId
 * and the raw start response into and out of the save data. OnStart then reads isLoadFailed and
 * faildFeatureId to open the battle scene, a feature screen or my page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleScene.Logic;

public class BattlePreloadPackage : PackageBase, IBattleSaveDataReadWriter
{
    //res
    App.Service.ResponseBattleStart resultBattleStart;
    /// <summary>
    /// Created in Awake, so OnCreate must run after Awake; keys go in with Hashtable.Add, which
    /// throws if the same key is added twice.
    /// </summary>
    protected Hashtable nextSceneParams;
    protected Dictionary<string, EffectObject> effectObjectMap;

    /// <summary>
    /// Battle being prepared, stored to and restored from save data through WriteBattle and
    /// ReadBattle.
    /// </summary>
    App.Model.Battle nextBattle;
    int stageId;
    /// <summary>
    /// -1 marks a missing deck and is checked on both the new and the resume path.
    /// </summary>
    int deckId;

    /// <summary>
    /// Raw start response text, kept so Write can store it and a resume can rebuild
    /// resultBattleStart from it; nulled at the start of a new preload.
    /// </summary>
    string startResponse;

    bool isLoadFailed = false;

    /// <summary>
    /// Non-zero only when the start API failed with error code 25601 on an in-session GVG feature
    /// quest; OnStart then opens that feature instead of my page.
    /// </summary>
    int faildFeatureId;
    
    // -------------------------------------------------

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public BattlePreloadPackage()
    {
    }

    /// <summary>
    /// クリエイト
    /// </summary>
    /// <returns></returns>
    public override IEnumerator OnCreate()
    {
        // With an empty table, hash["Stage"] is null, so the new-battle path logs an invalid stage
        // and stops.
        return OnCreate(new Hashtable());
    }

    /// <summary>
    /// クリエイト.
    /// </summary>
    /// <param name="hash">Hash.</param>
    public override IEnumerator OnCreate(Hashtable hash)
    {
        //セーブデータがあるかどうか
        if (Singleton<BattleSaveDataController>.Instance.ValidateSaveFile())
        {
            //ロード
            yield return Singleton<BattleSaveDataController>.Instance.Load();

            // A save file that exists but fails to load stops here and sets isLoadFailed, so
            // OnStart leaves the battle scene out.
            if (Singleton<BattleSaveDataController>.Instance.IsLoaded())
            {
                // Save data is loaded, so the battle is rebuilt from it instead of calling the
                // start API again.
                yield return OnResumePreload(hash);
            }
            else
            {
                Debug.LogError("Resume data Loading ... failed.");
                isLoadFailed = true;
                yield break;
            }
        }
        else 
        {
            // No valid save file: start a new battle from the scene parameters.
            yield return OnFirstPreload(hash);
        }
    }

    /// <summary>
    /// 新規データ作成
    /// </summary>
    public IEnumerator OnFirstPreload(Hashtable hash)
    {
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Start to pre loading ...");

        // Drops earlier save state so the records written below describe only this battle.
        Singleton<BattleSaveDataController>.Instance.Reset();
        startResponse = null;

        // Expects "Stage", "Battle" and "DeckId" keys; a missing or wrongly typed entry makes the
        // as cast yield null.
        App.Model.Stage stage = hash["Stage"] as App.Model.Stage;
        if (stage == null)
        {
            Debug.LogError("invalid stage.");
            yield break;
        }
        stageId = stage.id;
        
        App.Model.Battle battle = hash["Battle"] as App.Model.Battle;
        if (battle == null)
        {
            Debug.LogError("invalid battle.");
            yield break;
        }
        nextBattle = battle;

        int battleId = battle.id;
        // A missing DeckId becomes -1; a present value must be a boxed int or the cast throws.
        deckId = (hash["DeckId"] != null) ? (int)hash["DeckId"] : -1;

        if (deckId == -1)
        {
            Debug.LogError("invalid deck id.");
            yield break;
        }

        //新規記録なのでレジューム記録を作っておく
        Singleton<BattleSaveDataController>.Instance.Write(this);
        // This first record is written before the API call and holds battle, stage and deck but no
        // start response yet, since startResponse was nulled above.
        Singleton<BattleSaveDataController>.Instance.Save();
        
        // バトル開始 api の実行
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Request API : " + battleId + ", " + deckId);
        App.Service.BattleService battleService = new App.Service.BattleService();
        // ResponseStart and LastRawResult are read only after the request coroutine has finished.
        yield return StartCoroutine(battleService.RequestStart(battleId, deckId));
        resultBattleStart = battleService.ResponseStart;
        startResponse = battleService.LastRawResult;

        if (resultBattleStart == null || resultBattleStart.IsError)
        {
            isLoadFailed = true;
            // faildFeatureId is set only when the code is 25601, the quest is a feature in
            // session, the user is in a guild and the feature is GVG; any other failure leaves it
            // 0 and OnStart returns to my page.
            if (resultBattleStart != null && resultBattleStart.IsErrorReturn && resultBattleStart.ErrorCode == 25601)
            {
                // バトル開始 api がラウンドエラーで失敗した場合

                App.Model.Quest quest = stage.Area.Quest;
                if (!quest.IsFeature() || !quest.IsInSession())
                {
                    Debug.LogError("failed to quest start api. quest is not feature or not in session.");
                    yield break;
                }

                if (!UserData.OwnUser.IsJoinGuild())
                {
                    Debug.LogError("failed to quest start api. does not join guild.");
                    yield break;
                }

                App.Model.Feature feature = App.Data.Feature.GetByKey(quest.feature_id);
                if (feature == null || !feature.IsGvg())
                {
                    Debug.LogError("failed to quest start api. feature is not gvg.");
                    yield break;
                }

                faildFeatureId = feature.id;
            }
            else
            {
                Debug.LogError("failed to quest start api.");
            }
            yield break;
        }

        //無料AP消費処理
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Try to update User AP.");
        // Local user state changes only after a successful start: active deck, then AP and its
        // date from the response.
        UserData.OwnUser.active_deck = deckId;
        UserData.OwnUser.UpdateAP(resultBattleStart.user_ap, resultBattleStart.last_ap_date, true, true);

        //ステージチャレンジ数上げる
        if (stage.IsChallengeLimited()) {
            // Creates the user stage record if none exists, then counts this attempt and stamps
            // the current time.
            App.Model.UserStage userStage = UserData.Stage.FindOrNewByStageId(stage.id);
            ++userStage.challenge_num;
            userStage.last_limit_date = App.Util.AppTime.Now;
        }

        //消費アイテム処理
        App.IReceivable receivable = stage.CreateReceivable();
        // Stages without a consumable get a null receivable, and nothing is consumed.
        if (receivable != null) {
            receivable.Consume();
        }

        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Try to create resume data.");

        Singleton<BattleSaveDataController>.Instance.Write(this);
        // Second record, now including the start response, is saved before the end-transaction
        // request so a later resume can rebuild resultBattleStart.
        Singleton<BattleSaveDataController>.Instance.Save();
        // The same service instance is passed so its ResponseEndTransaction can be checked below.
        yield return StartCoroutine(Singleton<BattleSaveDataController>.Instance.RequestEndTransaction(battleService));

        if (battleService.ResponseEndTransaction == null || battleService.ResponseEndTransaction.IsError)
        {
            Debug.LogError("failed to quest start transaction api.");
            isLoadFailed = true;
            yield break;
        }

        // The FindById result goes into the scene parameters without a null check.
        App.Model.Deck activeDeck = UserData.Deck.FindById(deckId);

        //遷移先 Hash
        nextSceneParams.Add("Stage", stage);
        nextSceneParams.Add("Battle", battle);
        nextSceneParams.Add("Deck", activeDeck);
        nextSceneParams.Add("BattleStart", resultBattleStart);
        
        //エフェクトのプレロード
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Try to load effect objects.");
        // EffectMap is added only after loading, because LoadEffectObjects replaces
        // effectObjectMap with a new dictionary; adding earlier would pass the empty one made in
        // Awake.
        yield return StartCoroutine(LoadEffectObjects());
        nextSceneParams.Add("EffectMap", effectObjectMap);

        //プレロード終了
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad preload completed.");
    }

    /// <summary>
    /// レジューム判定
    /// </summary>
    public IEnumerator OnResumePreload(Hashtable hash)
    {
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Start to load resume data ...");

        // Fills nextBattle, stageId, deckId and, when stored, startResponse and resultBattleStart
        // through the Read method below.
        Singleton<BattleSaveDataController>.Instance.Read(this);

        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Validating data.");

        // The stage is looked up again by its saved id, since only the id is stored.
        App.Model.Stage stage = App.Data.Stage.GetByStageId(stageId);
        App.Model.Battle battle = nextBattle;

        //そもそもデータがないとか選択したステージがないとかのときははじまる
        if (stage == null || battle == null || deckId == -1)
        {
            Debug.LogError("invalid battle id or stage.");
            // The saved data is cleared before failing, so this record is not reused.
            Singleton<BattleSaveDataController>.Instance.Clear();
            isLoadFailed = true;
            yield break;
        }

        if (resultBattleStart == null)
        {
            Debug.LogError("failed to quest start api.");
            Singleton<BattleSaveDataController>.Instance.Clear();
            isLoadFailed = true;
            yield break;
        }
        
        App.Model.Deck activeDeck = UserData.Deck.FindById(deckId);

        //遷移先 Hash
        nextSceneParams.Add("Stage", stage);
        nextSceneParams.Add("Battle", battle);
        nextSceneParams.Add("Deck", activeDeck);
        nextSceneParams.Add("BattleStart", resultBattleStart);

        //エフェクトのプレロード
        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad Try to load effect objects.");
        // Same order as the new-battle path: load effects first, then add the new map.
        yield return StartCoroutine(LoadEffectObjects());
        nextSceneParams.Add("EffectMap", effectObjectMap);

        SmartBeat.SmartBeat.leaveBreadcrumb("BattlePrelad preload completed.");
    }

    /// <summary>
    /// OnFinish
    /// </summary>
    public override void OnFinish()
    {
        base.OnFinish();
    }


    public override void OnStart()
    {
        base.OnStart();
        
        // isLoadFailed is set on API failures and on resume load or validation failures; fresh-start
        // validation breaks leave it false and still enter the battle scene.
        if (isLoadFailed == false)
        {
            // BattleSceneに遷移
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Battle, true, UI.TransitionEffect.EffectType.TelevisionEnd, nextSceneParams, true);
        }
        else 
        {
            // Zero means the failure was not the GVG round case, so the user is sent to my page.
            if (faildFeatureId != 0)
            {
                // バトル開始 api がラウンドエラーで失敗した場合はフィーチャー画面に遷移
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.Feature, true, UI.TransitionEffect.EffectType.None, new Hashtable
                {
                    { FeaturePackage.Keys.FeatureId.ToString(), faildFeatureId },
                }, false);
            }
            else
            {
                //マイページに戻す
                Singleton<SceneManager>.Instance.NextScene(SceneLabel.MyPage, true);
            }
        }
    }

    // -------------------------------------------------

    protected override void Awake()
    {
        // Both containers exist before OnCreate runs, which adds to nextSceneParams.
        nextSceneParams = new Hashtable();
        effectObjectMap = new Dictionary<string, EffectObject>();
    }

    /// <summary>
    /// エフェクトオブジェクトの読み込みコルーチン
    /// </summary>
    protected IEnumerator LoadEffectObjects()
    {
        var service = new Resource.EffectObjectDownloadService();
        var effectDic = new Dictionary<string, EffectObject>();

        // Results arrive through callbacks; if only the error callback runs, effectDic stays the
        // empty dictionary made above and the map ends up empty.
        yield return StartCoroutine(service.GetAllToDic(
            (Dictionary<string, EffectObject> dic) => { effectDic = dic; },
            (string err) => { Debug.LogError("EffectObject LoadError " + err); }
        ));

        Debug.Log(effectDic.Count);
        // Copies into a new dictionary instead of keeping the callback's instance.
        effectObjectMap = new Dictionary<string, EffectObject>(effectDic);
    }

    /// <summary>
    /// Called by the controller's Read(this); it returns true on every path.
    /// </summary>
    public bool Read(BattleSaveData data)
    {
        //用意しておいたテーブルから戦闘を見つける
        nextBattle = Singleton<BattleSaveDataController>.Instance.ReadBattle(data);
        stageId = data.battleInfo.stageID;
        deckId = data.battleInfo.deckID;
        // An empty stored response leaves startResponse and resultBattleStart unchanged.
        if (!string.IsNullOrEmpty(data.battleInfo.StartResponse))
        {
            startResponse = data.battleInfo.StartResponse;
            //レジュームの時は書き込んでおいたやつからロードする
            resultBattleStart = Singleton<BattleSaveDataController>.Instance.ReadBattleStart(data);
        }

        if (!string.IsNullOrEmpty(data.battleInfo.RoundNextResponse))
        {
            App.Service.ResponseBattleRoundNext res;
            res = Singleton<BattleSaveDataController>.Instance.ToResponse<App.Service.ResponseBattleRoundNext>(data.battleInfo.RoundNextResponse);

            // The round from the stored round-next response replaces the round in the rebuilt
            // start response.
            resultBattleStart.round = res.round;     
        }

        return true;
    }

    /// <summary>
    /// Called by the controller's Write(this); it returns true on every path.
    /// </summary>
    public bool Write(BattleSaveData data)
    {
        //戦闘情報を書き込む
        Singleton<BattleSaveDataController>.Instance.WriteBattle(data, nextBattle);
        //ステージを書き込む
        data.battleInfo.stageID = stageId;
        //デッキ情報を書き込む
        data.battleInfo.deckID = deckId;
        //スタートのレスポンスを書き込む
        if(!string.IsNullOrEmpty(startResponse))
        {
            // Only a non-empty response is written, so a null startResponse leaves the data's
            // existing StartResponse as it was.
            data.battleInfo.StartResponse = startResponse;
        }

        return true;
    }
}
