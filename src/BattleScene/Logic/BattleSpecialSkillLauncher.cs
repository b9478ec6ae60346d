/*
 * Coordinates the choice of combo and solo special skills during a battle and then launches them.
 * Initialize builds the combo data for the deck's units and subscribes to the footer's card-holder
 * events and to the combo button clicks; Release removes those subscriptions. Each holder event
 * stores the current holder indexes and drives the flow: Set and Unset switch combos on or off
 * automatically, Choise resets the combos and stops time, Launch queues the solo and combo skills
 * into the engine, and Cancel restores the view. Combo button clicks toggle a combo and push the
 * result onto a history stack, and ShowSpecialSkillArea reads that stack to decide whose skill
 * info to show. The user character array has to be supplied through OnAddUserCharacter or
 * OnRemoveUserCharacter before any step that indexes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UI.Module.Battle;
using static UI.Module.Common.CardComboUIController;

namespace BattleScene.Logic
{
public class BattleSpecialSkillLauncher : Singleton<BattleSpecialSkillLauncher>
{
    //戦隊同士の組み合わせ
    List<BattleComboCharacters>     comboCharactersList     = new List<BattleComboCharacters>();
    //コンボボタンの押した履歴
    Stack<ComboButtonHistory>       comboButtonHistory      = new Stack<ComboButtonHistory>();
    //戦隊データ
    App.Model.Unit[]                units;
    //ユーザ戦隊データ
    UserCharacter[]                 userCharacters;
    //変身アイテムをセットしたインデックス配列
    int[]                           holderIndexes;
    //UI用戦隊組み合わせデータ
    List<CardComboInfomation>       comboInfoList;
    //演出
    BattleSpecialSkillEngine        engine;
    //簡易フォーカス用
    BattleScene.UI.BattleCamera.SimpleFocus simpleFocus     = new BattleScene.UI.BattleCamera.SimpleFocus();

    public BattleSpecialSkillLauncher()
    {
    }

    /// <summary>
    /// Must run before any holder event or button click reaches this object, because every later
    /// step reads comboInfoList, comboCharactersList and holderIndexes.
    /// </summary>
    public void Initialize(App.Model.Unit[] units)
    {
        this.units      = units;
        // One combo information entry is built for every combo derived from the units; the
        // RemoveAll below then filters out the inactive ones.
        this.comboInfoList  = CardComboInfomation.CreateCardComboInfomationsByUnits(new List<App.Model.Unit>(this.units));
        
        //戦隊が持っていないコンボは表示しない
        this.comboInfoList.RemoveAll((comboInfo)=>{
                return (comboInfo.Status == CardComboInfomation.CardComboStatus.Inactive);
            });
       
        //ここでキャッシュしないと参照された時にnullになっている可能性がある… 
        foreach (var comboInfo in this.comboInfoList)
        {
            //コンボオブジェクト資料保存
            BattleComboCharacters comboCharacters   = new BattleComboCharacters(comboInfo.ComboId, this.units);
            comboCharacters.Initilize();
            this.comboCharactersList.Add(comboCharacters);

            //UI部分初期化
            SetComboInfoStatus(comboInfo, CardComboInfomation.CardComboStatus.Inactive);
        }        
        //演出エンジン作成
        engine  = new BattleSpecialSkillEngine(OnComplateSpecialSkill);

        //各コールバック
        BattleScene.UI.BattleUIManager.Instance.FooterModule.OnChangeHolderStateCallback += this.OnHolderStateChanged;
        // These two handlers are removed again in Release, which makes Initialize and Release a
        // matched pair.
        BattleScene.UI.BattleUIManager.Instance.BattleComboButton.OnClickBattleComboButton += this.OnClickComboButton;
        //コンボボタン初期化
        BattleScene.UI.BattleUIManager.Instance.BattleComboButton.Initialize(comboInfoList);

    }
    
    /// <summary>
    /// Releases and forgets every combo object and unsubscribes both handlers. comboInfoList and
    /// userCharacters keep their references.
    /// </summary>
    public void Release()
    {
        //コンボリスト解放
        foreach (var comboCharacters in this.comboCharactersList)
        {
            comboCharacters.Release();
        }
        this.comboCharactersList.Clear();
        
        BattleScene.UI.BattleUIManager.Instance.FooterModule.OnChangeHolderStateCallback -= this.OnHolderStateChanged;
        BattleScene.UI.BattleUIManager.Instance.BattleComboButton.OnClickBattleComboButton -= this.OnClickComboButton;
        BattleScene.UI.BattleUIManager.Instance.BattleComboButton.Release();
    }
    
    /// <summary>
    /// ユーザ戦隊追加
    /// </summary>
    public void OnAddUserCharacter(UserCharacter addCharacter, UserCharacter[] userCharacters)
    {
        // The whole array replaces the stored one and is passed to every combo object, so combos
        // always check against the current lineup. The same applies to removal below.
        this.userCharacters = userCharacters;
        foreach (var comboCharacters in comboCharactersList)
        {
            comboCharacters.SetUserCharacters(this.userCharacters);
        }
    }

    /// <summary>
    /// ユーザ戦隊削除
    /// </summary>
    public void OnRemoveUserCharacter(UserCharacter removeCharacter, UserCharacter[] userCharacters)
    {
        this.userCharacters = userCharacters;
        foreach (var comboCharacters in comboCharactersList)
        {
            comboCharacters.SetUserCharacters(this.userCharacters);
        }
    }

    public void CancelSpecialSkill()
    {
        BattleScene.UI.BattleUIManager.Instance.FooterModule.CancelSpecialSkill();
    }

    public bool IsIncludeCombo()
    {
        // True as soon as at least one combo is Active.
        return comboInfoList.Exists((comboInfo)=>{
                return (comboInfo.Status == CardComboInfomation.CardComboStatus.Active);
            });
    }
    
    /// <summary>
    /// Gathers the Active combos, strips their members from the holder indexes, and queues solo
    /// skills first and combo skills after. For example, with holders [0,2,3] and one active combo
    /// covering 0 and 3, the remaining indexes are [2], so the engine gets userCharacters[2] with
    /// transform true and then the combo with transform true. holderIndexes must already have been
    /// set by a holder event.
    /// </summary>
    private void Launch()
    {
        //使用する必殺のコンボ有無で処理を分岐
        List<BattleComboCharacters> activeComboCharactersList = new List<BattleComboCharacters>();
        comboInfoList.ForEach((comboInfo)=>{
                if (comboInfo.Status == CardComboInfomation.CardComboStatus.Active)
                {
                    BattleComboCharacters comboCharacters = GetComboCharacters(comboInfo.ComboId);
                    if(comboCharacters != null)
                    {
                        activeComboCharactersList.Add(comboCharacters);
                    }
                }
            });
        
        //コンボのコンセプトにより、コンボで使用されたメンバーを除いた戦隊をリストの後方に移動するため
        //リストに含まれている戦隊を削除
        int[] activeCharactersIndexes = holderIndexes;
        foreach (var comboCharacters in activeComboCharactersList)
        {
            // Each active combo removes its own members in turn, so an index is left only when no
            // active combo uses it.
            activeCharactersIndexes = comboCharacters.RemoveSameIndex(activeCharactersIndexes);
        }

        //演出 終了
        BattleScene.UI.BattleUIManager.Instance.SpecialSkillDetail.Hide();
        BattleScene.UI.BattleUIManager.Instance.BattleEffect.HideSpecialAreaTarget();
        BattleGameTimeController.Instance.RevertSwitchedSpeed();

        //何らかの必殺演出が必要ならば始める
        if (activeCharactersIndexes.Length > 0 || !activeComboCharactersList.IsNullOrEmpty())
        {
            BattleScene.UI.BattleUIManager.Instance.FooterModule.OnBeginSpecialSkill();
        }

        //必殺実行
        engine.Reset();
        //コンボ以外
        if (activeCharactersIndexes.Length > 0)
        {
            bool isTransform = true;
            foreach (var index in activeCharactersIndexes)
            {
                engine.AddSpecialSkill(this.userCharacters[index], isTransform);
                // Only the first solo skill in the queue is flagged to transform; the ones after
                // it are not.
                isTransform = false;
            }
        }
        //コンボ
        foreach (var comboCharacters in activeComboCharactersList)
        {
            engine.AddSpecialSkill(comboCharacters, true);
        }
        
        //演出開始
        engine.Execute();
    }
    
    private void OnHolderStateChanged(BattleFooterModule.CardHolderEvent holderEvent)
    {
        // Stored before the switch so that every branch and every helper it calls sees the current
        // selection.
        this.holderIndexes      = holderEvent.holderIndexes;

        switch (holderEvent.state)
        {
        case BattleFooterModule.CardHolderEventState.Launch:
            BattleScene.UI.BattleUIManager.Instance.BattleComboButton.Hide();
            simpleFocus.Unfocus();
            Launch();
            break;
        case BattleFooterModule.CardHolderEventState.Set:
            // Clearing the history on Set, Unset and Choise means earlier button clicks no longer
            // steer ShowSpecialSkillArea.
            comboButtonHistory.Clear();
            ActivateBySetCard();
            ShowSpecialSkillArea();
            UpdateView();
            break;
        case BattleFooterModule.CardHolderEventState.Unset:
            comboButtonHistory.Clear();
            DeactivateByUnsetCard(holderEvent.index);
            ShowSpecialSkillArea();
            UpdateView();
            break;
        case BattleFooterModule.CardHolderEventState.Choise:
            comboButtonHistory.Clear();
            //コンボボタン表示
            foreach (var comboInfo in comboInfoList)
            {
                // Every combo is reset to Inactive at the start of a choice, which also recomputes
                // its shortage list for the current holders.
                SetComboInfoStatus(comboInfo, CardComboInfomation.CardComboStatus.Inactive);
            }
            BattleScene.UI.BattleUIManager.Instance.BattleComboButton.SetData(comboInfoList);
            //時間停止
            BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;
            //フォーカス
            BattleAreaManager battleAreaManager = BattleAreaManager.Instance;
            if (battleAreaManager.HasAreaGauge())
            {
                BattleIndexes areaGaugeHead = battleAreaManager.GetAreaGaugeHead();
                if (areaGaugeHead != null)
                {
                    BattleIndexes lastIndex         = battleAreaManager.GetAreaGaugeTail(1);
                    if (lastIndex != null)
                    {
                        // Centres the camera between the area gauge head and the gauge tail entry
                        // for 1 on the x axis. For example, head x 2 and tail x 6 give an offset
                        // of 4 and a focus of 2 + 4 × 0.5 = 4.
                        float focusOffsety          = lastIndex.ToPosition().x - areaGaugeHead.ToPosition().x;
                        simpleFocus.Focus(BattleScene.UI.BattleCamera.MainCamera, Vector3.zero, areaGaugeHead.ToPosition().x + focusOffsety * 0.5f);
                    }
                }
            }
            BattleScene.UI.BattleUIManager.Instance.HeaderModule.PlayHideAnimation(this);
            BattleScene.UI.BattleUIManager.Instance.BattleComboButton.Show();
            break;
        case BattleFooterModule.CardHolderEventState.Cancel:
            simpleFocus.Unfocus();
            BattleGameTimeController.Instance.RevertSwitchedSpeed();
            BattleScene.UI.BattleUIManager.Instance.BattleEffect.HideSpecialAreaTarget();
            BattleScene.UI.BattleUIManager.Instance.SpecialSkillDetail.Hide();
            BattleScene.UI.BattleUIManager.Instance.HeaderModule.PlayShowAnimation(this);
            BattleScene.UI.BattleUIManager.Instance.BattleComboButton.Hide();
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Toggles first and records afterwards, so the history entry holds the status after the click:
    /// Active when the combo was switched on, and Inactive when it was switched off or its
    /// activation was refused.
    /// </summary>
    private void OnClickComboButton(int comboId)
    {
        Toggle(comboId);
        
        //履歴保存
        CardComboInfomation comboInfo   = GetComboInformation(comboId);
        ComboButtonHistory history      = new ComboButtonHistory(comboInfo, comboInfo.Status);
        comboButtonHistory.Push(history);
        
        //再表示
        ShowSpecialSkillArea();
        UpdateView();
    }
    
    /// <summary>
    /// Called by the engine when its queue finishes; every non-null user character is told that all
    /// special skills are done.
    /// </summary>
    private void OnComplateSpecialSkill(IBattleSpecialSkillContext context)
    {
        BattleScene.UI.BattleUIManager.Instance.FooterModule.OnFinishSpecialSkill();
        BattleScene.UI.BattleUIManager.Instance.HeaderModule.PlayShowAnimation(this);
        //必殺処理終了した旨を通知
        foreach (UserCharacter userCharacter in this.userCharacters)
        {
            if (userCharacter != null)
            {
                userCharacter.OnCompletedAllSpecialSkill(context);
            }
        }
    }

    /// <summary>
    /// Switches on the given combo after switching off every other combo that shares at least one
    /// member with it, so no member belongs to two Active combos. For example, activating combo A
    /// {0,1} sets combo B {1,2} Inactive. A matching combo object must exist, because its
    /// SeqIndexes are read without a null check.
    /// </summary>
    private void Activate(int comboId)
    {
        BattleComboCharacters targetComboCharacters = GetComboCharacters(comboId);

        comboCharactersList.ForEach(
            delegate(BattleComboCharacters comboCharacters) {
                //同一オブジェクトは除外
                if (comboCharacters == targetComboCharacters)
                {
                    return;
                }

                foreach (var seqIndex in targetComboCharacters.SeqIndexes)
                {
                    if (comboCharacters.IsIncludeComboMember(seqIndex))
                    {
                        CardComboInfomation targetComboInfo = this.GetComboInformation(comboCharacters.ComboId);
                        SetComboInfoStatus(targetComboInfo, CardComboInfomation.CardComboStatus.Inactive);
                        break;
                    }
                }
            }
        );
        
        CardComboInfomation comboInfo = GetComboInformation(comboId);
        if (comboInfo != null)
        {
            SetComboInfoStatus(comboInfo, CardComboInfomation.CardComboStatus.Active);
        }
        
    }
    
    private void Deactivate(int comboId)
    {
        CardComboInfomation comboInfo = GetComboInformation(comboId);
        if (comboInfo != null)
        {
            SetComboInfoStatus(comboInfo, CardComboInfomation.CardComboStatus.Inactive);
        }
    }
    
    /// <summary>
    /// An Active combo always turns off. An Inactive one turns on only when it matches the holder
    /// indexes and passes CheckSpecialSkill; otherwise nothing changes.
    /// </summary>
    private void Toggle(int comboId)
    {
        CardComboInfomation comboInfo = GetComboInformation(comboId);
        switch (comboInfo.Status)
        {
        case CardComboInfomation.CardComboStatus.Active:
            Deactivate(comboId);
            break;
        case CardComboInfomation.CardComboStatus.Inactive:
            BattleComboCharacters comboCharacters = GetComboCharacters(comboId);
            if (comboCharacters.IsMatch(this.holderIndexes) && comboCharacters.CheckSpecialSkill())
            {
                Activate(comboId);
            }
            break;
        default:
            break;
        }
    }

    private void ActivateBySetCard()
    {
        //コンボボタンの自動オン処理
        BattleComboCharacters comboCharacters = GetComboCharactersByLastCard(false);
        if (comboCharacters != null)
        {
            Activate(comboCharacters.ComboId);
        }
    }

    private void DeactivateByUnsetCard(int deckIndex)
    {
        //コンボボタンの自動オフ処理
        List<int> memberComboIds    = App.Data.ComboMember.GetComboIdByUnitId(units[deckIndex].resource_unit_id);
        foreach (var memberComboId in memberComboIds)
        {
            Deactivate(memberComboId);
        }
    }
    
    /// <summary>
    /// スキル表示
    /// </summary>
    private void ShowSpecialSkillArea()
    {
        //コンボと単体スキル表示を切り替える処理

        //履歴を参照してコンボボタンの状態とコンボを更新する。
        //履歴がない場合は最後にセットされたアイテムからコンボを算出
        
        BattleComboCharacters comboCharacters = null;

        //キャラクターをセットしていない状態で戻ると一時的に隠れてしまうため、
        //とりあえずのスキル表示を行う
        if (comboButtonHistory.Count > 0)
        {
            // An Active entry on top is used without popping it. An Inactive top starts the
            // popping loop below, which removes entries for good until it finds one that was
            // recorded Active and is still Active. For example, with [A on, B off] and B on top, B
            // and then A are popped, and A is shown if it is still Active.
            ComboButtonHistory history = comboButtonHistory.Peek();
            if (history.Status == CardComboInfomation.CardComboStatus.Active)
            {
                comboCharacters = GetComboCharacters(history.ComboInfo.ComboId);
            }
            else if(history.Status == CardComboInfomation.CardComboStatus.Inactive)
            {
                while (comboButtonHistory.Count > 0)
                {
                    history = comboButtonHistory.Pop();
                    if (history.Status == CardComboInfomation.CardComboStatus.Active && 
                        history.ComboInfo.Status == CardComboInfomation.CardComboStatus.Active)
                    {
                        comboCharacters = GetComboCharacters(history.ComboInfo.ComboId);
                        break;
                    }
                }
            }
        }

        //とりあえずの表示なので、最後に選択した戦隊について情報を決める
        if (comboCharacters == null)
        {
            // With true, only combos that are currently Active qualify, so the display does not
            // bring back a combo the user switched off.
            comboCharacters = GetComboCharactersByLastCard(true);
        }

        if (comboCharacters == null)
        {
            // With no combo found, the solo info of the most recently set card is shown.
            int deckIndex = this.holderIndexes[this.holderIndexes.Length - 1];
            userCharacters[deckIndex].ShowSpecialSkillInfo();
        }
        else
        {
            CardComboInfomation comboInfo = GetComboInformation(comboCharacters.ComboId);
            comboCharacters.ShowSpecialSkillInfo(comboInfo);
        }
    }
    
    /// <summary>
    /// 最後にセットした戦隊とコンボ一致する戦隊組み合わせを取得
    /// </summary>
    private BattleComboCharacters GetComboCharactersByLastCard(bool isExceptInactive=false)
    {
        int seqIndex = this.holderIndexes[this.holderIndexes.Length-1];
        List<BattleComboCharacters> comboCharactersList = new List<BattleComboCharacters>();
        foreach (var comboCharacters in this.comboCharactersList)
        {
            if (comboCharacters.IsIncludeComboMember(seqIndex) && comboCharacters.IsMatch(this.holderIndexes) && comboCharacters.CheckSpecialSkill())
            {
                if (isExceptInactive)
                {
                    CardComboInfomation comboInfo = GetComboInformation(comboCharacters.ComboId);
                    if (comboInfo.Status == CardComboInfomation.CardComboStatus.Inactive)
                    {
                        continue;
                    }
                }

                comboCharactersList.Add(comboCharacters);
            }
        }

        if (comboCharactersList.IsNullOrEmpty())
        {
            return null;
        }
        //sort
        comboCharactersList.Sort(
            delegate(BattleComboCharacters a, BattleComboCharacters b) {
                if (a.SeqIndexes.Length != b.SeqIndexes.Length)
                {
                    return b.SeqIndexes.Length - a.SeqIndexes.Length;
                }
                return a.ComboId - b.ComboId;
            }
        );
        
        return comboCharactersList[0];
    }

    /// <summary>
    /// コンボボタンとスキル名の表示を更新する
    /// </summary>
    private void UpdateView()
    {
        // Both the footer slots and the combo button are refreshed from the same comboInfoList, so
        // they always show the same statuses.
        BattleScene.UI.BattleUIManager.Instance.FooterModule.SetComboAnimationSlots(this.units, this.comboInfoList);
        BattleScene.UI.BattleUIManager.Instance.BattleComboButton.SetData(this.comboInfoList);
    }
    
    /// <summary>
    /// UI用戦隊組み合わせデータを取得
    /// </summary>
    private CardComboInfomation GetComboInformation(int comboId)
    {
        return this.comboInfoList.Find((comboInfo)=>{
                return comboInfo.ComboId == comboId;
            });
    }
    
    /// <summary>
    /// 戦隊組み合わせデータ取得
    /// </summary>
    private BattleComboCharacters GetComboCharacters(int comboId)
    {
        return comboCharactersList.Find((comboCharacters) => {
                    return comboCharacters.ComboId == comboId;
                });
    }

    /// <summary>
    /// UI用戦隊組み合わせステータス変更
    /// </summary>
    private void SetComboInfoStatus(CardComboInfomation comboInfo, CardComboInfomation.CardComboStatus status)
    {
        BattleComboCharacters comboCharacters = GetComboCharacters(comboInfo.ComboId);
        // Each status change also recomputes the members still missing from the current holder
        // indexes. A BattleComboCharacters with the same ComboId is required.
        comboInfo.Status                = status;
        comboInfo.ShortageMemberList    = comboCharacters.GetShortageMemberList(this.holderIndexes);
    }

    /// <summary>
    /// Pairs a combo with its status at the moment of the click. ComboInfo is a shared reference
    /// whose Status can change later, which is why ShowSpecialSkillArea checks both the recorded
    /// status and the current one.
    /// </summary>
    class ComboButtonHistory
    {
        public CardComboInfomation  ComboInfo;
        public CardComboInfomation.CardComboStatus  Status      { get; private set; }
        
        public ComboButtonHistory(CardComboInfomation comboInfo, CardComboInfomation.CardComboStatus status)
        {
            this.ComboInfo      = comboInfo;
            this.Status         = status;
        }
    }
}
}// end of namespace
