/*
 * Popup for restoring AP with either the stone entry or an AP medicine item picked from a scroll
 * list. A node click, or the smoke-test hook, takes the isRequest lock and runs
 * ApRecoverCheckRoutine. If too few are owned, stones go to payment and medicine goes to a prompt
 * offering the shop. Otherwise a use popup asks for confirmation and starts the matching server
 * request. On success the user's AP (and coins, for stones) are updated, listeners are notified
 * and a finish popup is shown; closing it hides this popup. The routines clear isRequest where
 * they end, and each frame Update sets node states from AP level and redraws the recovery
 * countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Common.Popup;
using App;
using App.Service;
using SmokeTest;

/**
 * AP回復アイテム 確認ポップアップ
 */
namespace UI.Module.Shop
{
    public class APRecoverConfirmPopup : PopupBase
    {
        /// <summary>
        /// Keys read from the Hashtable given to UpdateView; Message carries a MessageType.
        /// </summary>
        public enum keys
        {
            Message,   // 画面説明
        };

        /// <summary>
        /// Battle switches the header text to the battle variant; Normal gets the standard text.
        /// </summary>
        public enum MessageType
        {
            Normal ,   // 通常
            Battle ,   // クエストバトル画面
        };

        // メッセージ
        private MessageType               messageType;
        [SerializeField] private Text     message;
        // 回復タイム
        [SerializeField] private Text     restTime;
        // リスト
        [SerializeField] private ScrollListController listController;

        // AP回復使用ポップアップ
        private APRecoverUsePopup    apRecoverUsePopup = null;
        // AP回復完了ポップアップ
        private APRecoverFinishPopup apRecoverFinishPopup = null;
        // 共通ポップアップ
        private ConfirmPopup commonPopup = null;

        /// <summary>
        /// Each service holds its last response, which the request routines read after yielding on
        /// the request.
        /// </summary>
        private ShopService shopService = new ShopService();
        private ItemService itemService = new ItemService();

        /// <summary>
        /// Data behind the scroll list: the stone entry first, then AP medicines. It is built once
        /// in Initialize and pushed to the list again on every UpdateView.
        /// </summary>
        private List<APRecoverItem> recoverItemList = new List<APRecoverItem>();

        /// <summary>
        /// These formats are filled in UpdateView from locale text, and Update and UpdateAllButton
        /// use them to build the countdown text.
        /// </summary>
        private string SecondTimeFormat = string.Empty;

        private string RemainingRecoveryApFormat;
        private string DayTimeFormat;
        private string HourTimeFormat;
        private string MinuteTimeFormat;

        // 通信中フラグ
        private bool isRequest;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Guarded so the item list is built only once, even if Initialize is called again.
            if (IsInitialize) { return; }

            base.Initialize();

            // アイテムリスト
            recoverItemList.Clear();
            // 石
            recoverItemList.Add(new APRecoverItem(0));
            // AP回復薬リスト
            List<App.Model.Item> apItemList = Data.Item.GetList().FindAll(item => item.IsApMedicine());
            // アイテム
            foreach(App.Model.Item item in apItemList)
            {
                // One entry per item for which IsApMedicine holds, in Data.Item list order, after
                // the stone entry.
                recoverItemList.Add(new APRecoverItem(item.id));
            }

            // リスト初期化
            listController.Initialize();
            // Node clicks go to OnClickNode, which takes the isRequest lock before anything else.
            listController.onSelectNode = OnClickNode;
        }

        protected override void OnFinishShow()
        {
            base.OnFinishShow();

            // Lets a smoke-test run trigger OnClickUseStone once the popup has finished showing.
            SmokeTestManager.GetInstance("SmokeTest").TrySimple(OnClickUseStone, 1f);
        }

        protected override void OnDestroy()
        {
            // The child popups are created lazily and owned by this popup, so they are destroyed
            // along with it.
            if (apRecoverUsePopup != null)
            {
                Destroy(apRecoverUsePopup.gameObject);
                apRecoverUsePopup = null;
            }

            if (apRecoverFinishPopup != null)
            {
                Destroy(apRecoverFinishPopup.gameObject);
                apRecoverFinishPopup = null;
            }

            if (commonPopup != null)
            {
                Destroy(commonPopup.gameObject);
                commonPopup = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// ビュー更新
        /// </summary>
        /// <param name="datas"></param>
        public override void UpdateView(Hashtable datas)
        {
            // The lock is cleared, and node states are set without a list refresh, because
            // UpdateList right after this redraws the list with the new states.
            base.UpdateView(datas);

            // リクエスト中フラグOFF
            isRequest = false;

            // ボタン更新
            UpdateAllButton(false);
            // アイテムリスト更新
            listController.UpdateList(recoverItemList);

            // Reloaded on each UpdateView; Update formats the countdown with these every frame.
            RemainingRecoveryApFormat = Singleton<LocaleTextManager>.Instance.GetText("REMAINING_RECOVERY_TIME_AP");
            DayTimeFormat = Singleton<LocaleTextManager>.Instance.GetText("TIMER_DAY");
            HourTimeFormat = Singleton<LocaleTextManager>.Instance.GetText("TIMER_HOUR");
            MinuteTimeFormat = Singleton<LocaleTextManager>.Instance.GetText("TIMER_MIN");
            SecondTimeFormat = Singleton<LocaleTextManager>.Instance.GetText("TIMER_SEC");

            // ハッシュ取得処理
            this.initByHashTable(datas);

            // messageType keeps its earlier value when datas lacks the Message key, so a reused
            // popup can show the battle text again.
            if (messageType == MessageType.Battle)
            {
                message.text = Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_CONFIRM_BATTLE_LABEL");
            }
            else
            {
                message.text = Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_CONFIRM_LABEL");
            }
            
        }

        /// <summary>
        /// ハッシュ取得処理
        /// </summary>
        /// <param name="datas"></param>
        private void initByHashTable(Hashtable datas)
        {
            // Null datas leaves messageType unchanged.
            if (datas == null)
            {
                return;
            }

            // メッセージ種別がある場合
            if (datas.ContainsKey(keys.Message))
            {
                this.messageType = (MessageType)datas[keys.Message];
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public override void OnClickClose()
        {
            // リクエスト中の場合は、何もしない
            if (isRequest)
            {
                return;
            }

            // リクエスト中にする
            isRequest = true;

            // The lock is set here and not cleared, so once closing starts, no node click or
            // second close gets through.
            base.OnClickClose();
        }

        /// <summary>
        /// 石を使う(スモークテスト用)
        /// </summary>
        private void OnClickUseStone()
        {
            // リクエスト中の場合は、何もしない
            if (isRequest)
            {
                return;
            }
            // リクエスト中にする
            isRequest = true;

            // Finds the stone entry and sends it through the same check that a node click uses.
            APRecoverItem recoverItem = listController.GetList<APRecoverItem>().FirstOrDefault(item => { return item.IsStone(); });
            if (recoverItem != null)
            {
                StartCoroutine(ApRecoverCheckRoutine(recoverItem));
            }
        }

        /// <summary>
        /// ノードをクリック
        /// </summary>
        /// <param name="index"></param>
        /// <param name="obj"></param>
        /// <param name="node"></param>
        private void OnClickNode(int index, System.Object obj, ScrollListNode node)
        {
            // リクエスト中の場合は、何もしない
            if (isRequest)
            {
                return;
            }

            // リクエスト中にする
            isRequest = true;

            APRecoverItem targetObj = obj as APRecoverItem;
            if (targetObj != null)
            {
                StartCoroutine(ApRecoverCheckRoutine(targetObj));
            }
        }

        /// <summary>
        /// AP回復 確認処理
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IEnumerator ApRecoverCheckRoutine(APRecoverItem item)
        {
            // 持っている数がチェック用の消費数未満
            bool isHave = item.GetRecoverItemNum() >= item.GetRecoverItemUseNum();
            // If fewer are owned than one use consumes (for example 0 owned against 1 needed), the
            // use popup is skipped: stones go to payment, medicine to a prompt offering the shop.
            if (isHave == false)
            {
                // 石の場合
                if (item.IsStone())
                {
                    // 課金画面
                    yield return StartCoroutine(IAPManager.Instance.StartPayment());
                    // リクエストフラグをオフにする
                    isRequest = false;
                }
                else
                {
                    // AP回復薬の購入確認
                    ApRecoverItemPurchaseConfirm();
                }
                // Both branches release the lock: the stone branch after payment finishes, the
                // medicine branch in the prompt's callback.
                yield break;
            }

            // インスタンスが空
            if (apRecoverUsePopup == null)
            {
                // Created once and reused for later checks.
                apRecoverUsePopup = ModuleFactory.CreateModule<APRecoverUsePopup>();
            }
            // インスタンスを登録
            Hashtable datas = new Hashtable();
            datas.Add("recoverItem", item);
            // The chosen item is passed under the key recoverItem. The callback reads IsUse to
            // decide whether to send a request; a cancel only releases the lock.
            SceneManager.Instance.AddPopup(apRecoverUsePopup, Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_USE_CONFIRM_TITLE"), (popup) =>
            {
                // 使用する場合
                if (apRecoverUsePopup.IsUse)
                {
                    // 石の場合
                    if (item.IsStone())
                    {
                        // 課金回復
                        StartCoroutine(ApRecoverRequestRoutine());
                    }
                    else
                    {
                        // アイテムのリクエスト
                        StartCoroutine(ItemApRecoverRequestRoutine(item));
                    }
                }
                else
                {
                    // リクエストフラグをオフにする
                    isRequest = false;
                }
            }, datas);
        }

        /// <summary>
        /// AP回復薬の購入確認
        /// </summary>
        private void ApRecoverItemPurchaseConfirm()
        {
            // インスタンスが空
            if (commonPopup == null)
            {
                // Created once and reused, like the other child popups.
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }

            // プリセット
            Hashtable datas = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleConfirm);
            // 説明
            datas.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_NOT_HAVE_ITEM_LABEL"));
            // インスタンスを登録
            SceneManager.Instance.AddPopup(commonPopup, Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_NOT_HAVE_ITEM"), (popup) => {
                // はいが選ばれた場合
                if (commonPopup.IsYes())
                {
                    // Yes moves to the Shop scene and hides this popup; either answer releases the
                    // lock.
                    Singleton<SceneManager>.Instance.NextScene(SceneLabel.Shop, true);
                    Hide();
                }

                // リクエストフラグをオフにする
                isRequest = false;
            }, datas);

        }

        /// <summary>
        /// AP回復処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator ApRecoverRequestRoutine()
        {
            // ボタン全て押せない状態にする
            this.SetAllButtonView(false, false, true);

            // リクエスト
            yield return StartCoroutine(shopService.RequestRecoverAp());

            // レスポンス結果を判定
            ResponseShopRecoverAp response = shopService.ResponseShopRecoverAp;
            // On an error without IsErrorReturn, this popup stays open for another try.
            if (response == null || response.IsError)
            {
                // エラーが発生した場合の遷移先
                if (response != null && response.IsErrorReturn)
                {
                    this.Hide();
                }
                // リクエストフラグをオフにする
                isRequest = false;
                // Releasing the lock lets the user try again; the next Update restores the node
                // states that were all disabled before the request.
                yield break;
            }
            // AP回復
            UserData.OwnUser.UpdateAP(response.ap, response.last_ap_date);
            // コイン
            UserData.OwnUser.UpdateCoins(response.coin, response.free_coin, response.pay_coin);
            // ユーザーに変更を通知
            UserData.NotifyChangeOwnUser();

            // The lock stays set until the finish popup closes, so Update leaves the nodes
            // disabled until then.
            this.SetAPRecoverFinishPopup();
        }

        /// <summary>
        /// AP回復処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator ItemApRecoverRequestRoutine(APRecoverItem item)
        {
            // ボタン全て押せない状態にする
            this.SetAllButtonView(false, false, true);

            // リクエスト
            yield return StartCoroutine(itemService.RequestRecoverApItem(item.ItemId));

            // レスポンス結果を判定
            ItemService.ResponseItemRecoverAp response = itemService.ItemRecoverAp;
            // Error handling matches the stone path. On success the local item count drops by the
            // per-use count, for example 3 owned with a use count of 1 leaves 2. On failure
            // nothing is consumed.
            if (response == null || response.IsError)
            {
                // エラーが発生した場合の遷移先
                if (response != null && response.IsErrorReturn)
                {
                    this.Hide();
                }
                // リクエストフラグをオフにする
                isRequest = false;
                yield break;
            }
            // AP回復
            UserData.OwnUser.UpdateAP(response.ap, response.last_ap_date);

            // アイテムを消費
            UserData.Item.FindById(item.ItemId).Consume(item.GetRecoverItemUseNum());

            // ユーザーに変更を通知
            UserData.NotifyChangeOwnUser();

            this.SetAPRecoverFinishPopup();
        }

        /// <summary>
        /// AP回復完了ポップアップ
        /// </summary>
        private void SetAPRecoverFinishPopup()
        {
            // Created once and reused across recoveries.
            if (apRecoverFinishPopup == null)
            {
                apRecoverFinishPopup = ModuleFactory.CreateModule<APRecoverFinishPopup>();
            }
            // No datas are passed. Closing this popup hides the confirm popup if it is still
            // active, and releases the lock.
            SceneManager.Instance.AddPopup(apRecoverFinishPopup, Singleton<LocaleTextManager>.Instance.GetText("SHOP_AP_RECOVER_FINISH"), (popup) => {
                // 非表示にしている場合は、スルー
                if (gameObject != null && gameObject.activeSelf)
                {
                    this.Hide();
                }
                // リクエストフラグをオフにする
                isRequest = false;
            });
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // 毎フレーム更新
            UpdateAllButton();

            // 回復までの時間
            int recoverSec = UserData.OwnUser.GetMaxRecoverApSec();
            // 日
            string strDay = string.Empty;
            // The seconds are split into days, hours, minutes and seconds, and zero parts other
            // than seconds are left out. For example, 90061 s gives 1 day, 1 hour, minute 01 and
            // second 01.
            int day = recoverSec / (24 * 60 * 60);
            if (day > 0)
            {
                strDay = string.Format(DayTimeFormat, day);
                recoverSec -= (day * 24 * 60 * 60);
            }
            // 時
            string strHour = string.Empty;
            int hour = recoverSec / (60 * 60);
            if (hour > 0)
            {
                strHour = string.Format(HourTimeFormat, hour);
                recoverSec -= (hour * 60 * 60);
            }
            // 分
            string strMin = string.Empty;
            int min = recoverSec / 60;
            if (min > 0)
            {
                // Minutes and seconds are padded to two digits; days and hours are not.
                strMin = string.Format(MinuteTimeFormat, min.ToString("00"));
                recoverSec -= min * 60;
            }
            // 秒
            string strSec = string.Format(SecondTimeFormat, recoverSec.ToString("00"));
            restTime.text = RemainingRecoveryApFormat + strDay + strHour + strMin + strSec;
        }

        /// <summary>
        /// ボタンを変更する
        /// </summary>
        private void UpdateAllButton(bool isRefresh = true)
        {
            // 最大AP状態の場合
            if (UserData.OwnUser.IsLimitAp())
            {
                // 回復中は、表示を変更しない(無料石しか使わないので)
                if (isRequest == false)
                {
                    // 全て、押せない状態にする
                    this.SetAllButtonView(false, false, isRefresh);
                }
                // This zero countdown is written before Update builds its own countdown later in
                // the same frame, which replaces this text.
                restTime.text = RemainingRecoveryApFormat + string.Format(SecondTimeFormat, "00");
            }
            // 最大AP状態ではないが、それに近い状態
            else if(UserData.OwnUser.IsMaxAp())
            {
                // 回復中は、表示を変更しない(無料石しか使わないので)
                if (isRequest == false)
                {
                    // 石のみ、押せる状態にする
                    this.SetAllButtonView(false, true, isRefresh);
                }
            }
            else
            {
                // 回復中は、表示を変更しない(無料石しか使わないので)
                if (isRequest == false)
                {
                    // 全て、押せる状態にする
                    this.SetAllButtonView(true, false, isRefresh);
                }
            }
        }

        /// <summary>
        /// 全てノードの状態を変更する
        /// </summary>
        /// <param name="isActive"></param>
        /// <param name="stoneOn"></param>
        /// <param name="isRefresh"></param>
        private void SetAllButtonView(bool isActive, bool stoneOn = false, bool isRefresh = true)
        {
            // stoneOn forces the stone entry on whatever isActive says; for example (false, true)
            // enables only the stone, the state used near max AP. updateScroll records whether any
            // SetActive call reported a change, so the list is redrawn only then.
            bool updateScroll = false;
            foreach(APRecoverItem item in recoverItemList)
            {
                if (stoneOn && item.IsStone())
                {
                    if (item.SetActive(true))
                    {
                        updateScroll = true;
                    }
                }
                else
                {
                    if (item.SetActive(isActive))
                    {
                        updateScroll = true;
                    }
                }
            }

            // アップデートスクロールが変更された場合
            if (isRefresh && updateScroll)
            {
                // UpdateView passes isRefresh false because UpdateList right after it redraws the
                // list anyway.
                listController.Refresh();
            }
        }
    }
}
