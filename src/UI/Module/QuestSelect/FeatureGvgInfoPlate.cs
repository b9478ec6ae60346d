/*
 * Runs the info plate shown for a guild-versus-guild quest. Show wraps the UserFeature in a
 * UserFeatureGvg and passes the selected rival to a callback from the rival plate. UpdateButtons
 * then shows or hides action buttons for three cases: no rival, a finished rival (defeated or
 * timed out), or an active one. Each button starts a coroutine that calls FeatureService, reads
 * the matching response after the yield, and on success updates the gvg model, redraws buttons or
 * opens a popup. The shared isDisabledInput flag stops each click handler while another flow is
 * running. Show must run first, since it creates gvgFeature and the rival callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Module.Common;
using UI.Module.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
    /// <summary>
    /// GvGクエスト用情報プレート
    /// </summary>
    public class FeatureGvgInfoPlate : FeatureInfoPlateBase
    {
        /// <summary>
        /// RequestRescueSelect refuses to start a new rescue once contributingRivalIds holds this
        /// many ids and the selected rival is not one of them.
        /// </summary>
        const int RescueLimit = 5;  // 貢献クランの上限

        /// <summary>
        /// Raised by RequestRescueList only when the response list is non-empty, with the selected
        /// rival and that list, so the owner can build the list UI.
        /// </summary>
        public Action<App.Model.UserFeatureRival, List<App.Model.UserFeatureRescue>> onUpdateRescueList;
        /// <summary>
        /// Invoked after a rescue start or cancel succeeds, and on an error-return result; when it
        /// is null, the error path only logs and does not revert the rival.
        /// </summary>
        public Action onCloseRescueList;
        /// <summary>
        /// Receives the merged UserFeature after RequestDone succeeds.
        /// </summary>
        public Action<App.Model.UserFeature> onDoneRival;

        [SerializeField]
        FeatureRivalInfoPlate rivalInfoPlate;
        [SerializeField]
        Button portalButton;
        [SerializeField]
        Button guildBoardButton;
        [SerializeField]
        GameObject guildBoardNoticeIcon;
        [SerializeField]
        Button rescueRequestButton;
        [SerializeField]
        Text rescueRequestText;
        [SerializeField]
        Button rescueListButton;
        [SerializeField]
        GameObject rescueListNoticeIcon;
        [SerializeField]
        Button rescueSelectButton;
        [SerializeField]
        Text rescueSelectText;
        [SerializeField]
        Button rivalInfoButton;  // 対戦情報ボタン
        [SerializeField]
        Button rivalResultButton;  // リザルトボタン

        /// <summary>
        /// Built in Show by rivalInfoPlate; called whenever the selected rival changes or its
        /// defeated_health is raised.
        /// </summary>
        Action<App.Model.UserFeatureRival> updateRivalInfoCallback;
        App.Service.FeatureService service = new App.Service.FeatureService();
        App.Model.UserFeatureGvg gvgFeature;

        /// <summary>
        /// Replaced by rival_ids from each successful, non-empty rescue list response; an empty or
        /// failed response leaves the previous ids in place.
        /// </summary>
        List<int> contributingRivalIds = new List<int>();  // 貢献中のクラン
        /// <summary>
        /// Each handler sets it at entry. It is cleared when its request returns, on an early exit,
        /// or when the guild board or terms popup closes. After a portal scene transition starts it
        /// stays set.
        /// </summary>
        bool isDisabledInput;  // 入力待機中はfalse

        // ポップアップ
        ConfirmPopup confirmPopup;
        FeatureRivalInfoPopup rivalInfoPopup;
        FeatureContributionRewardPopup contributionRewardPopup;
        GuildBoardPopup guildBoardPopup;
        GuildBoardTermsPopup guildBoardTermsPopup;

        /// <summary>
        /// Listeners are added once here, so Show can run many times without stacking handlers.
        /// </summary>
        void Awake()
        {
            this.AddButtonListeners();
        }

        void AddButtonListeners()
        {
            this.portalButton.onClick.AddListener(() => this.ToFeaturePortal());
            this.guildBoardButton.onClick.AddListener(() => OnClickGuildBoardButton());
            this.rescueRequestButton.onClick.AddListener(() => StartCoroutine(this.RequestRescue()));
            this.rescueListButton.onClick.AddListener(() => StartCoroutine(this.RequestRescueList()));
            this.rescueSelectButton.onClick.AddListener(() => StartCoroutine(this.RequestRescueSelect()));
            this.rivalInfoButton.onClick.AddListener(() => StartCoroutine(this.RequestRivalInfo()));
            // Both buttons open the same info request; UpdateButtons shows the result button only
            // for a finished rival and the info button only for an active one.
            this.rivalResultButton.onClick.AddListener(() => StartCoroutine(this.RequestRivalInfo()));
        }

        /// <summary>
        /// Destroys each popup this plate has created and nulls its field, so the next use creates
        /// a new one through ModuleFactory; the guild board popup gets its own Release first.
        /// </summary>
        public override void Release()
        {
            if (this.rivalInfoPopup != null)
            {
                Destroy(this.rivalInfoPopup.gameObject);
                this.rivalInfoPopup = null;
            }
            if (this.contributionRewardPopup != null)
            {
                Destroy(this.contributionRewardPopup.gameObject);
                this.contributionRewardPopup = null;
            }
            if (this.confirmPopup != null)
            {
                Destroy(this.confirmPopup.gameObject);
                this.confirmPopup = null;
            }
            if (this.guildBoardPopup != null)
            {
                this.guildBoardPopup.Release();
                Destroy(this.guildBoardPopup.gameObject);
                this.guildBoardPopup = null;
            }
            if (this.guildBoardTermsPopup != null)
            {
                Destroy(this.guildBoardTermsPopup.gameObject);
                this.guildBoardTermsPopup = null;
            }
        }

        /// <summary>
        /// 表示します
        /// </summary>
        public override void Show(App.Model.Quest quest, App.Model.UserFeature userFeature)
        {
            if (quest == null || userFeature == null)
            {
                Debug.LogError("quest or userFeature is null");
                return;
            }

            // A new wrapper is built on every call, replacing the previous gvgFeature and its
            // selected rival.
            this.gvgFeature = new App.Model.UserFeatureGvg(userFeature);
            this.updateRivalInfoCallback = this.rivalInfoPlate.CreateUpdateInfoCallback(this, quest, null);
            // SelectedRival may be null here; UpdateButtons then takes the no-rival branch.
            this.updateRivalInfoCallback(this.gvgFeature.SelectedRival);

            this.UpdateButtons();
        }

        public void ChangeRival(App.Model.UserFeatureRival rival, bool isRivalSelect)
        {
            if (this.updateRivalInfoCallback == null)
            {
                Debug.LogError("updateRivalInfoCallback is null.");
                return;
            }

            // The model and rival plate change only when IsChangeRival says so, but buttons are
            // redrawn on every call so select mode can switch on or off.
            if (this.gvgFeature.IsChangeRival(rival))
            {
                this.gvgFeature.SelectedRival = rival;
                this.updateRivalInfoCallback(rival);
            }

            this.UpdateButtons(isRivalSelect);
        }

        public void RevertRival()
        {
            // Returns to DefaultRival with select mode off; used when a rescue selection comes
            // back with an error.
            this.ChangeRival(this.gvgFeature.DefaultRival, false);
        }

        public override void ChangeRivalState(App.Model.UserFeatureRival.State state)
        {
            // Buttons are recomputed from gvgFeature's current selected rival.
            this.UpdateButtons();
        }

        /// <summary>
        /// ボタンの表示を更新します
        /// </summary>
        void UpdateButtons(bool isRivalSelect = false)
        {
            // 一度ボタンを非表示に
            this.portalButton.gameObject.SetActive(false);
            // Every branch below only turns buttons on, so all of them must be reset first or
            // buttons from a previous rival would stay visible.
            this.guildBoardButton.gameObject.SetActive(false);
            this.rescueRequestButton.gameObject.SetActive(false);
            this.rescueListButton.gameObject.SetActive(false);
            this.rescueListNoticeIcon.SetActive(false);
            this.rescueSelectButton.gameObject.SetActive(false);
            this.rivalInfoButton.gameObject.SetActive(false);
            this.rivalResultButton.gameObject.SetActive(false);
            // The guild board notice icon follows UserData in all three cases, unlike the rescue
            // list icon.
            this.guildBoardNoticeIcon.SetActive(UserData.HasNewGuildBoardMessage);

            // rivalが変更された場合もあるので、ここでrivalを取得
            var rival = gvgFeature.SelectedRival;

            // With no selected rival, only navigation and the rescue list are offered.
            if (rival == null)  // GvG移動
            {
                // GvGポータル or ギルド掲示板 or 貢献クラン一覧 or 貢献クラン選択開始
                this.portalButton.gameObject.SetActive(true);
                this.guildBoardButton.gameObject.SetActive(true);
                this.rescueListButton.gameObject.SetActive(true);
                // The rescue list notice icon lights only when IsRescue reports a rescue for this
                // feature.
                this.rescueListNoticeIcon.SetActive(this.gvgFeature.IsRescue());
            }
            else if (rival.IsDefeat() || rival.IsTimeLimit())  // リザルト
            {
                // GvGポータル or ギルド掲示板 or リザルト
                this.portalButton.gameObject.SetActive(true);
                this.guildBoardButton.gameObject.SetActive(true);
                this.rivalResultButton.gameObject.SetActive(true);
            }
            else
            {
                var gvg = this.gvgFeature;
                this.rivalInfoButton.gameObject.SetActive(true);
                // isRivalSelect is true while a rival is picked from the rescue list: then only
                // the info and select buttons show, otherwise portal, board and list show and
                // select is hidden.
                this.portalButton.gameObject.SetActive(!isRivalSelect);
                this.guildBoardButton.gameObject.SetActive(!isRivalSelect);
                this.rescueListButton.gameObject.SetActive(!isRivalSelect);
                this.rescueListNoticeIcon.SetActive(!isRivalSelect && this.gvgFeature.IsRescue());

                var isStop = this.gvgFeature.IsRescueOtherRival();
                // The select button reads as cancel when the user is already rescuing another
                // rival, and as start otherwise.
                var id = isStop ? "FEATURE_RESCUE_CANCEL" : "FEATURE_RESCUE_START";
                this.rescueSelectButton.gameObject.SetActive(isRivalSelect);
                this.rescueSelectText.text = Singleton<LocaleTextManager>.Instance.GetText(id);

                if (gvg.IsOwnRival() && !isRivalSelect)
                {
                    // For the user's own rival outside select mode, the request button stays
                    // visible but turns non-interactive with the in-progress label once
                    // CanRescueRequest is false.
                    var id2 = gvg.CanRescueRequest() ? "FEATURE_RESCUE_REQUEST" : "FEATURE_RESCUE_NOW";
                    this.rescueRequestButton.gameObject.SetActive(true);
                    this.rescueRequestButton.interactable = gvg.CanRescueRequest();
                    this.rescueRequestText.text = Singleton<LocaleTextManager>.Instance.GetText(id2);
                }
                else
                {
                    this.rescueRequestButton.gameObject.SetActive(false);
                }
            }
        }

        // ポップアップ

        /// <summary>
        /// リザルトポップアップ
        /// </summary>
        void ShowRivalInfoPopup(App.Service.FeatureService.ResponseGvgRescueContributions result)
        {
            // The rival is captured here, so the close callback below checks the state of this
            // same object.
            var rival = this.gvgFeature.SelectedRival;

            if (this.rivalInfoPopup == null)
            {
                this.rivalInfoPopup = ModuleFactory.CreateModule<FeatureRivalInfoPopup>();
            }

            // 撃破HP更新 自クラン貢献 or 自分貢献
            if (this.gvgFeature.IsOwnRival() || (result.list != null && result.list.Any(x => x.uid == UserData.OwnUser.uid)))
            {
                if (result.rival_defeated_health > rival.defeated_health)
                {
                    rival.defeated_health = result.rival_defeated_health;
                    this.updateRivalInfoCallback(rival);
                }
            }

            var data = new Hashtable();
            data.Add(FeatureRivalInfoPopup.Keys.Data, result.ToPopupData(rival, this.gvgFeature.FeatureId));
            // Closing the popup on a defeated or timed-out rival starts RequestDone; this is how
            // the result button leads to completing the rival.
            Singleton<SceneManager>.Instance.AddPopup(this.rivalInfoPopup, data, (p) =>
            {
                if (rival.IsDefeat() || rival.IsTimeLimit())
                {
                    StartCoroutine(this.RequestDone());
                }
            });
        }

        /// <summary>
        /// 貢献報酬ポップアップ
        /// </summary>
        void ShowContributionRewardPopup(App.Service.FeatureService.ResponseGvgDone result)
        {
            if (this.contributionRewardPopup == null)
            {
                this.contributionRewardPopup = ModuleFactory.CreateModule<FeatureContributionRewardPopup>();
            }

            var data = new Hashtable();
            data.Add(FeatureContributionRewardPopup.Keys.Result, result);
            // The close callback does nothing; rewards were already received before this popup
            // opens.
            Singleton<SceneManager>.Instance.AddPopup(this.contributionRewardPopup, data, _ => { });
        }

        /// <summary>
        /// GvGポータル
        /// </summary>
        void ToFeaturePortal()
        {
            if (this.isDisabledInput)
            {
                return;
            }
            this.isDisabledInput = true;

            // ギルドバトル開催チェック
            if (!gvgFeature.HasRound())
            {
                // The not-open popup does not clear the flag itself, so it is released here.
                this.ShowConfirmPopup("FEATURE_GVG_NOT_OPEN");
                this.isDisabledInput = false;
                return;
            }

            var data = new Hashtable();
            data[FeaturePackage.Keys.FeatureId.ToString()] = gvgFeature.FeatureId;
            // The flag is not released on this path, since the scene changes; FeatureId is passed
            // under the string form of the FeaturePackage key.
            Singleton<SceneManager>.Instance.NextScene(SceneLabel.Feature, true, UI.TransitionEffect.EffectType.Wipe, data, false);
        }

        /// <summary>
        /// ギルド掲示板ボタン押下
        /// </summary>
        void OnClickGuildBoardButton()
        {
            if (this.isDisabledInput)
            {
                return;
            }
            this.isDisabledInput = true;

            // If the terms were accepted the board opens at once. Otherwise the terms popup comes
            // first: agreeing records acceptance in UserData and opens the board, and declining
            // releases the flag.
            if (UserData.OwnUser.termbbs_accepted)
            {
                this.ShowGuildBoard();
                return;
            }
            else
            {
                if (this.guildBoardTermsPopup == null)
                {
                    this.guildBoardTermsPopup = ModuleFactory.CreateModule<GuildBoardTermsPopup>();
                }
                Singleton<SceneManager>.Instance.AddPopup(this.guildBoardTermsPopup, string.Empty, (p) =>
                {
                    var termsPopup = p as GuildBoardTermsPopup;
                    if (termsPopup.IsAgreed == true)
                    {
                        UserData.OwnUser.termbbs_accepted = true;
                        this.ShowGuildBoard();
                    }
                    else
                    {
                        this.isDisabledInput = false;
                    }
                }, null);
            }
        }

        /// <summary>
        /// ギルド掲示板表示
        /// </summary>
        void ShowGuildBoard()
        {
            if (this.guildBoardPopup == null)
            {
                this.guildBoardPopup = ModuleFactory.CreateModule<GuildBoardPopup>();
            }
            // Input is released when the board closes, not when it opens, so other buttons stay
            // blocked while it is on screen.
            Singleton<SceneManager>.Instance.AddPopup(this.guildBoardPopup, string.Empty, _ =>
            {
                this.isDisabledInput = false;
            }, null);
            // Only the icon is hidden; the next UpdateButtons sets it again from
            // UserData.HasNewGuildBoardMessage.
            if (this.guildBoardNoticeIcon.activeSelf == true)
            {
                this.guildBoardNoticeIcon.SetActive(false);
            }
        }

        /// <summary>
        /// 汎用ポップアップを出します
        /// </summary>
        void ShowConfirmPopup(string noteKey)
        {
            // The popup is created lazily and reused. It uses the SimpleMessage preset with the
            // localized "ERROR" title and the note from noteKey. It does not touch
            // isDisabledInput, so callers release it.
            if (this.confirmPopup == null)
            {
                this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            data[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText(noteKey);
            Singleton<SceneManager>.Instance.AddPopup(this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"), null, data);
        }

        // API

        /// <summary>
        /// 救援要請
        /// </summary>
        IEnumerator RequestRescue()
        {
            if (this.isDisabledInput)
            {
                yield break;
            }
            this.isDisabledInput = true;

            // The model is checked again before the API call; if it refuses, the flag is released
            // and nothing is sent.
            if (!gvgFeature.CanRescueRequest())
            {
                Debug.LogError("cannot rescue request.");
                this.isDisabledInput = false;
                yield break;
            }

            yield return this.service.RequestGvgRescueRequest(gvgFeature.FeatureId);
            // The flag is released before the result is inspected, so an API error still leaves
            // input enabled.
            this.isDisabledInput = false;

            var result = this.service.Common;
            if (result == null || result.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            // The local model is updated first, so the redraw shows the request button in its new
            // CanRescueRequest state.
            gvgFeature.ApplyRescueRequest();
            this.UpdateButtons();
        }

        /// <summary>
        /// 貢献クラン一覧
        /// </summary>
        IEnumerator RequestRescueList()
        {
            if (this.isDisabledInput)
            {
                yield break;
            }

            this.isDisabledInput = true;
            yield return this.service.RequestGvgRescuelist(gvgFeature.FeatureId);
            this.isDisabledInput = false;

            var result = this.service.GvgRescueList;
            if (result == null || result.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            // A null or empty list shows the not-found popup and leaves contributingRivalIds and
            // the list UI untouched.
            if (result.list == null || result.list.Count == 0)  // ダイアログ
            {
                this.ShowConfirmPopup("FEATURE_RESCUE_NOT_FOUND");
                yield break;
            }

            this.contributingRivalIds.Clear();
            // Kept for the RescueLimit check in RequestRescueSelect.
            this.contributingRivalIds.AddRange(result.rival_ids);

            // 貢献してクラン一覧を作る
            if (this.onUpdateRescueList != null)
            {
                this.onUpdateRescueList(gvgFeature.SelectedRival, result.list);
            }
            else
            {
                Debug.LogError("onUpdateRescueList is null.");
            }
        }

        /// <summary>
        /// 貢献クラン選択
        /// </summary>
        IEnumerator RequestRescueSelect()
        {
            if (this.isDisabledInput)
            {
                yield break;
            }
            this.isDisabledInput = true;

            // 救援開始 or 救援取り消し
            var isCancel = gvgFeature.IsOwnRival() || gvgFeature.IsRescueOtherRival();
            if (isCancel)
            {
                yield return this.service.RequestGvgRescueCancel(gvgFeature.FeatureId);
            }
            else
            {
                // For example, with ids {1,2,3,4,5}, selecting rival 6 shows the limit popup,
                // while selecting rival 3 goes ahead because it is already in the list.
                if (this.contributingRivalIds.Count >= FeatureGvgInfoPlate.RescueLimit && !contributingRivalIds.Any(id => id == gvgFeature.SelectedRival.id))
                {
                    this.ShowConfirmPopup("FEATURE_RESCUE_LIMIT");
                    this.isDisabledInput = false;
                    yield break;
                }
                yield return this.service.RequestGvgRescueStart(gvgFeature.FeatureId, gvgFeature.SelectedRival.id);
            }
            this.isDisabledInput = false;

            // The same response property is read after both start and cancel.
            var result = this.service.GvgRescueSelect;
            if (result == null || result.IsError)
            {
                if (result != null && result.IsErrorReturn && this.onCloseRescueList != null)
                {
                    // エラー表示してから閉じる
                    this.onCloseRescueList();
                    this.RevertRival();
                }
                else
                {
                    Debug.LogError("api error.");
                }
                yield break;
            }

            // The model applies the returned rival with the cancel flag. The list is then closed
            // and that rival selected with normal buttons, but only if onCloseRescueList is set.
            gvgFeature.ApplyRival(result.rival, isCancel);
            if (this.onCloseRescueList != null)
            {
                this.onCloseRescueList();
                this.ChangeRival(result.rival, false);
            }
            else
            {
                Debug.LogError("onCloseRescueList is null.");
            }
        }

        /// <summary>
        /// 対戦情報
        /// </summary>
        IEnumerator RequestRivalInfo()
        {
            if (this.isDisabledInput)
            {
                yield break;
            }
            this.isDisabledInput = true;

            var rival = this.gvgFeature.SelectedRival;
            if (rival == null)
            {
                Debug.LogError("rival is null.");
                yield break;
            }

            // The contributions fetched for the selected rival feed the popup and may raise its
            // defeated_health.
            yield return this.service.RequestGvgRescueContributions(gvgFeature.FeatureId, rival.id);
            this.isDisabledInput = false;

            var result = this.service.GvGRescueContributions;
            if (result == null || result.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            // 対戦情報表示
            this.ShowRivalInfoPopup(result);
        }

        /// <summary>
        /// 踏破設定
        /// </summary>
        IEnumerator RequestDone()
        {
            // Started from the info popup's close callback; by then RequestRivalInfo has released
            // the flag, so the guard only stops a second overlapping run.
            if (this.isDisabledInput)
            {
                yield break;
            }

            this.isDisabledInput = true;
            yield return this.service.RequestGvgDone(gvgFeature.FeatureId, gvgFeature.SelectedRival.id);
            this.isDisabledInput = false;

            var result = this.service.GvgDone;
            if (result == null || result.IsError)
            {
                Debug.LogError("api error.");
                yield break;
            }

            // Defeat is read before Merge, so it reflects the rival that just finished rather than
            // the merged state.
            var isDefeat = this.gvgFeature.SelectedRival.IsDefeat();
            var userFeature = this.gvgFeature.Merge(result.user_feature);
            // The merged rival may be null, which sends UpdateButtons to the no-rival branch.
            this.ChangeRival(userFeature.rival, false);
            if (this.onDoneRival != null)
            {
                this.onDoneRival(userFeature);
            }
            else
            {
                Debug.LogError("onDoneRival is null.");
            }

            // 貢献報酬
            if (isDefeat && result.HasRewards())
            {
                // Rewards are received only for a defeat, not a time-out, in four groups. The own
                // user is then notified of the change before the reward popup opens.
                App.Receivable.Receive(result.all_rewards);
                App.Receivable.Receive(result.own_rewards);
                App.Receivable.Receive(result.rank1_rewards);
                App.Receivable.Receive(result.rank2_rewards);
                UserData.NotifyChangeOwnUser();
                this.ShowContributionRewardPopup(result);
            }
        }
    }
}
