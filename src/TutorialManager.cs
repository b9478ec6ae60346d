using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Tutorial;
using App.Service;
using App.Core;
using Coroutine = App.Core.Coroutine;
using App.Util;
using UI.Module.Common.Popup;

/// <summary>
/// チュートリアル管理
/// </summary>
public class TutorialManager
{

    private static TutorialManager instance;
    /// <summary>
    /// インスタンス
    /// </summary>
    public static TutorialManager Instance
    {
        get 
        {
            if (instance == null)
            {
                instance = new TutorialManager();
            }
            return instance; 
        } 
    }

    /// <summary>
    /// チュートリアルステップ
    /// </summary>
    public enum Step
    {
        None = 0,
        Install,
        TermsAgree,
        Download,
        Episode_01, // アバンOP
        Battle_01_01, // 戦闘開始
        Battle_01_02, // 魔法使いのガチャ
        Battle_01_03, // スキル・フィーバー説明
        Battle_01_04, // 魔法使いのスキル説明
        BattleRoundClear,
        Battle_02_01,
        BattleClear,
        Nickname, //名前入力
        Episode_02, // エピローグ
        MyToGasha, // 30マイプレゼント
        GashaLot, // 30マイ引いてもらう
        GashaDone, // 30マイ引いてもらったあと
        RiderTop,
        RiderEdit_01, // ライダー有効化説明
        RiderEdit_02, // ライダー装着説明
        Quest, // クエスト選択
        Done,
    }

    /// <summary>
    /// 現在のチュートリアルステップ
    /// </summary>
    public Step CurrentStep
    {
        get { return CastStep(UserData.OwnUser.tutorial.step); }
    }

    /// <summary>
    /// 最終チュートリアルステップ
    /// </summary>
    public Step Last = Step.Quest;
    /// <summary>
    /// 最終ステップか
    /// </summary>
    public bool IsLastStep
    {
        get { return (CurrentStep >= Last); }
    }

    /// <summary>
    /// チュートリアル中か
    /// </summary>
    public bool IsInTutorial
    {
        get { return UserData.OwnUser.IsInTutorial(); }
    }

    /// <summary>
    /// チュートリアルパート中か
    /// </summary>
    public bool IsInFuncTutorial
    {
        get { return HasNavi(); }
    }

    /// <summary>
    /// チュートリアルサービス
    /// </summary>
    protected TutorialService sv = new TutorialService();

    #region チュートリアルステップ

    /// <summary>
    /// 整数系からステップに変換
    /// </summary>
    public static Step CastStep(int step)
    {
        return (Step)System.Enum.ToObject(typeof(Step), step);
    }

    /// <summary>
    /// 指定したステップまで完了しているか
    /// </summary>
    public bool IsComplateStep(Step step)
    {
        return step <= CurrentStep;
    }

    /// <summary>
    /// 現在のステップは指定したステップ以下か
    /// </summary>
    public bool IsCurrentStepLessThan(Step step)
    {
        return CurrentStep <= step;
    }

    /// <summary>
    /// ステップを進める
    /// アクションのみで進めるステップ用
    /// </summary>
    public IEnumerator DoneStep(Step step)
    {
        if (UserData.OwnUser.IsOpen())
        {
            yield break;
        }
        if (IsComplateStep(step))
        {
            yield break;
        }

        // 完了を通知
        yield return Coroutine.BeginCoroutine(sv.RequestDone(step));
        if (sv.ResponseDone == null || sv.ResponseDone.IsError)
        {
            // エラー
            yield break;
        }
        UpdateStep(sv.ResponseDone.step);
    }

    /// <summary>
    /// チュートリアル完了時の処理
    /// </summary>
    public IEnumerator DoneInitTutorial()
    {
        if (!IsLastStep)
        {
#if UNITY_EDITOR
            Debug.LogWarning("not last step");
#endif
        }

        UserService usv = new UserService();
        // ユーザーをオープンにするリクエスト
        yield return Coroutine.BeginCoroutine(usv.RequestOpen());
        if (usv.ResponseOpen == null || usv.ResponseOpen.IsError)
        {
            // エラー
            yield break;
        }
        // ユーザーのデータを変更
        UserData.OwnUser.Open();

        // Growthbeat
        GrowthbeatManager.Instance.SetEventTutorialFinish();
        // analytics
        AnalyticsManager.Instance.SendEventTutorial();

        // ローカルデータをリロード
        yield return Coroutine.BeginCoroutine(InitializeSequence.Instance.LoadUser());
        SceneManager.Instance.SetOverlayCollider(false);
    }

    /// <summary>
    /// ステップ更新
    /// </summary>
    public void UpdateStep(Step step)
    {
        UpdateStep((int)step);
    }

    /// <summary>
    /// ステップ更新
    /// </summary>
    protected void UpdateStep(int step)
    {
        if (UserData.OwnUser.IsOpen())
        {
            return;
        }
        // 完了予定で無いと更新しない
        if ((int)CurrentStep < step)
        {
            UserData.OwnUser.tutorial.step = step;
        }
    }

    /// <summary>
    /// 次のステップを取得
    /// </summary>
    protected Step GetNextStep()
    {
        if (IsLastStep)
        {
            Debug.LogWarning("already Last");
            return Last;
        }
        
        bool isGetNext = false;
        foreach (Step s in System.Enum.GetValues(typeof(Step)))
        {
            if (isGetNext)
            {
                return s;
            }
            if (s == CurrentStep)
            {
                isGetNext = true;
            }
        }
        Debug.LogWarningFormat("next step missing, current : {0}", CurrentStep.ToString());
        return Last;
    }

    #endregion
    #region 表示

    /// <summary>
    /// ユーザー名入力
    /// </summary>
    public IEnumerator ShowNameInputPopup()
    {
        TutorialNickNamePopup popup = ModuleFactory.CreateModule<TutorialNickNamePopup>();
        bool isClosed = false;
        SceneManager.Instance.AddPopup(
            popup,
            LocaleTextManager.Instance.GetText("TUTORIAL_NICKNAME_INPUT_TITLE"),
            (PopupBase p) => { isClosed = true; },
            null
        );
        yield return new WaitUntil(() => isClosed);
        popup.Destroy();
        GameObject.Destroy(popup.gameObject);
    }

    /// <summary>
    /// シーン遷移
    /// </summary>
    public void NextScene(bool forceShowProgress = false)
    {
        if (!IsInTutorial)
        {
            SceneManager.Instance.SetOverlayCollider(false);
        }
        if (UserData.OwnUser.IsOpen())
        {
            SceneManager.Instance.NextScene(SceneLabel.MyPage, true);
            return;
        }

        SceneLabel next;
        Hashtable args = new Hashtable();
        bool isShowProgress = forceShowProgress;
        switch (CurrentStep)
        {
            case Step.None:
            case Step.Install:
            case Step.TermsAgree:
            case Step.Download:
                next = SceneLabel.Adv;
                args[AdvPackage.Keys.AdvId.ToString()] = UserData.OwnUser.tutorial.adv_01_id.ToString();
                args[AdvPackage.Keys.NextSceneLabel] = SceneLabel.Tutorial.ToString();
                args["DoneStep"] = ((int)Step.Episode_01).ToString();
                break;
            case Step.Episode_01:
            case Step.Battle_01_01:
            case Step.Battle_01_02:
            case Step.Battle_01_03:
            case Step.Battle_01_04:
            case Step.BattleRoundClear:
            case Step.Battle_02_01:
                next = SceneLabel.BattlePreload;
                args["Stage"] = App.Data.Stage.GetByStageId(UserData.OwnUser.tutorial.stage_id);
                args["Battle"] = UserData.OwnUser.tutorial.battle;
                args["DeckId"] = UserData.OwnUser.active_deck;
                break;
            case Step.BattleClear:
            case Step.Nickname:
                next = SceneLabel.Adv;
                args[AdvPackage.Keys.AdvId.ToString()] = UserData.OwnUser.tutorial.adv_02_id.ToString();
                args[AdvPackage.Keys.NextSceneLabel] = SceneLabel.Tutorial.ToString();
                args["DoneStep"] = ((int)Step.Episode_02).ToString(); 
                break;
            case Step.Episode_02:
                next = SceneLabel.MyPage;
                isShowProgress = true; // エピソードを進めたので更新確認は必須
                break;
            case Step.MyToGasha:
                next = SceneLabel.Gasha;
                break;
            case Step.GashaLot:
            case Step.GashaDone:
                next = SceneLabel.MyPage;
                break;
            case Step.RiderTop:
                next = SceneLabel.Rider;
                break;
            case Step.RiderEdit_01:
                next = SceneLabel.RiderDeck;
                break;
            case Step.RiderEdit_02:
            case Step.Quest:
                next = SceneLabel.QuestSelect;
                break;
            default:
                next = SceneLabel.MyPage;
                break;
        }
        Hashtable result = args != null && args.Count > 0 ? args : null;
        SceneManager.Instance.NextScene(next, true, UI.TransitionEffect.EffectType.None, result, isShowProgress);
    }

    /// <summary>
    /// 指定のEpisodeIdがチュートリアルADVに含まれているかチェック
    /// </summary>
    public bool IsTutorialAdv2(int advId)
    {
        if (UserData.OwnUser.IsOpen())
        {
            return false;
        }
        return advId == UserData.OwnUser.tutorial.adv_02_id;
    }

    #endregion
    #region チュートリアルパート

    /// <summary>
    /// ID変換
    /// </summary>
    public static NavigationId CastNavigationId(int naviId)
    {
        return (NavigationId)Enum.ToObject(typeof(NavigationId), naviId);
    }

    /// <summary>
    /// パートID
    /// </summary>
    public enum NavigationId
    {
        None = 0,
        InitBattleRound1 = 100000,
        InitBattleStart,
        InitBattleSummon,
        InitBattleSummonAll,
        InitBattleFever,
        InitBattleRound2 = 100010,
        InitBattleSpecial,
        InitBattleClear,
        InitMyPageToGasha = 101000,
        InitGasha = 102000,
        InitGashaLot = 103000,
        InitMypageToRider = 104000,
        InitRidrerToDeck = 105000,
        InitRiderDeckEdit = 106000,
        InitQuestSelect = 107000,
        // 機能チュートリアル
        FuncUnitEnhance = 200000,
        FuncUnitEnhanceComplate,
        FuncUnitEvolve = 201000,
        FuncUnitEvolveComplete,
        FuncEmblemCreate = 202000,
        FuncEmblemEquip = 203000,
        FuncPatrolPre = 204000,
        FuncPatrol,
    }

    protected TutorialNavigation navi;
    public Func<string, IEnumerator> onNavigationCallback = null;

    /// <summary>
    /// チュートリアルパート再生
    /// </summary>
    public IEnumerator PlayNavigation(NavigationId naviId, bool isForcePlay = false)
    {
        if (!isForcePlay && !CanPlayNavigation(naviId))
        {
            yield break;
        }

        targetNaviId = naviId;
        // Serverから再生情報を取得
        yield return Coroutine.BeginCoroutine(sv.RequestNavigationScript(targetNaviId));
        if (sv.ResponseNavigationScript == null || sv.ResponseNavigationScript.IsError)
        {
            yield break;
        }
        string script = sv.ResponseNavigationScript.script;

        // UI表示
        SceneManager.Instance.AddNavigationCanvas();
        if (ErrorHandler.IsShowError)
        {
            // エラー表示中は待ち
            yield return new WaitUntil(() => ErrorHandler.IsShowError == false);
        }
        // UI作成
        navi = ModuleFactory.CreateModule<TutorialNavigation>();
        navi.onSystemCallback = OnNavigationSystemCallback;
        navi.onFinishCallback = OnNavigationFinish;
        ObjectUtil.AddChild(SceneManager.Instance.GetCanvas(CanvasLabel.Navigation), navi.gameObject);

        // イベント載っけて再生
        // ユーザー進捗更新もやる
        navi.Play(script);
        yield return new WaitUntil(() => navi.IsPlaying == false);

        // 破棄
        navi.Destroy();
        GameObject.Destroy(navi.gameObject);
        navi = null;
        SceneManager.Instance.RemoveNavigationCanvas();
    }

    /// <summary>
    /// チュートリアル終了時の処理
    /// </summary>
    protected IEnumerator OnNavigationFinish()
    {
        // チュートリアルパートを終了したことを通知
        yield return Coroutine.BeginCoroutine(sv.RequestNavigationDone(targetNaviId));
        if (sv.ResponseNavigationDone == null || sv.ResponseNavigationDone.IsError)
        {
            // エラー
            yield break;
        }
        // 終了したパートを保存
        DoneNavigation(targetNaviId);
        // ステップ更新
        UpdateStep(sv.ResponseNavigationDone.step);
    }

    /// <summary>
    /// チュートリアルパート中か
    /// </summary>
    public bool HasNavi()
    {
        return navi != null;
    }

    /// <summary>
    /// チュートリアルパート取得
    /// </summary>
    public TutorialNavigation GetNavi()
    {
        if (!HasNavi())
        {
#if UNITY_EDITOR
            Debug.LogWarning("navi missing");
#endif
        }
        return navi;
    }

    /// <summary>
    /// 再生完了しているか
    /// </summary>
    public bool IsDoneNavigation(NavigationId naviId)
    {
        return UserData.OwnUser.tutorial.IsDoneNavigation(naviId);
    }

    /// <summary>
    /// 再生可能か
    /// </summary>
    public bool CanPlayNavigation(NavigationId naviId)
    {
        App.Model.Tutorial navi = App.Data.Tutorial.GetByKey((int)naviId);
        if (navi == null)
        {
            return false;
        }
        return navi.CanPlay();
    }

    /// <summary>
    /// 再生完了したことを記憶
    /// </summary>
    public void DoneNavigation(NavigationId naviId)
    {
        UserData.OwnUser.tutorial.DoneNavigation(naviId);
    }

    /// <summary>
    /// ナビゲーションでのコマンド拡張
    /// </summary>
    public void AddNavigationExtraCommandMethod(Func<TutorialCommand, IEnumerator> func)
    {
        TutorialNavigation.AddExtraCommandMethod(func);
    }

    /// <summary>
    /// ナビゲーションでのコマンド拡張クリア
    /// </summary>
    public void ClearNavigationExtraCommandMethod()
    {
        TutorialNavigation.ClearExtraCommandMethod();
    }

    protected NavigationId targetNaviId;
    /// <summary>
    /// チュートリアル中のシステムコール
    /// </summary>
    protected IEnumerator OnNavigationSystemCallback(string actionKey)
    {
        if (onNavigationCallback != null)
        {
            yield return Coroutine.BeginCoroutine(onNavigationCallback(actionKey));
        }
    }

    #endregion
}
