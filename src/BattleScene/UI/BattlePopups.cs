/*
 * Shows and closes the battle's modal popups: pause, retire confirmation, defeat, win, reward and
 * event result. Each Show method stores the caller's close callback and the current game speed in
 * shared fields, sets the speed to Stop, creates its popup through ShowPopups with the shared
 * parameter table, and wires the button handlers. The handlers close the popup through ClosePopup,
 * put the saved speed back and report a bool to the callback. The retire popup is stacked over the
 * pause or defeat popup and returns its answer through its own callback. Because closeCallback,
 * prevType and sceneParams are single fields, a later Show call replaces the values an earlier
 * open popup would use.
 */
using UnityEngine;
using System;
using System.Collections;
using UI.Module.Battle;
using BattleScene.Logic;
using UI.Module.Common.Popup;
using App.Model;

namespace BattleScene.UI
{
    /// <summary>
    /// バトル画面のポップアップ表示関連のクラス
    /// </summary>
    public class BattlePopups : MonoBehaviour
    {
        /// <summary>
        /// Receives true when the pause or defeat popup ends in retiring, and always true from the
        /// win, reward and event-result popups. It receives false when play resumes or continues.
        /// </summary>
        public delegate void OnClosePopup(bool bGiveUp);

        // 一時停止ダイアログ
        private PausePopup pausePopup = null;

        // リタイアポップアップ
        private RetirePopup retirePopup = null;

        // 敗北ウィンドウ
        private DefeatPopup defeatPopup = null;

        // 勝利ウィンドウ
        private WinPopup winPopup = null;

        // 報酬ウィンドウ
        private BonusPopup bonusPopup = null;

        // 専用バトル報酬ウィンドウ
        private EventResultPopup eventResultPopup = null;

        // ポップアップが閉じられるときに呼ばれるコールバック
        private OnClosePopup closeCallback;

        // ポップアップに渡すパラメータ
        private Hashtable sceneParams = new Hashtable();

        // 直前のゲームスピード
        private BattleGameTimeController.GameSpeedType prevType;

        /// <summary>
        /// 指定したポップアップを表示する
        /// </summary>
        /// <returns>表示したポップアップのインスタンス</returns>
        private T ShowPopups<T>() where T : PopupBase
        {
            // Every popup receives "UserState". Keys set by earlier Show calls, such as WinText or
            // BattleWin, are never removed from the table.
            BattleUserState state = Singleton<BattleUserState>.Instance;
            sceneParams["UserState"] = state;
            T popupModule = ModuleFactory.CreateModule<T>();
            Singleton<SceneManager>.Instance.AddPopup(popupModule, sceneParams);

            return popupModule;
        }

        /// <summary>
        /// 指定したポップアップを閉じる
        /// </summary>
        /// <param name="popups">閉じるポップアップのインスタンス</param>
        /// <param name="callback">ポップアップを閉じきったときに呼ばれるコールバック</param>
        private void ClosePopup<T>(T popups, Action callback = null) where T:PopupBase
        {
            // Replaces any earlier hide callback. The caller's callback runs after hiding finishes
            // and before the popup's GameObject is destroyed.
            popups.HideFinishCallBack = () => { if (callback != null) { callback(); } Destroy(popups.gameObject); };
            popups.Hide();
        }

        /// <summary>
        /// 一時停止ダイアログを表示する
        /// </summary>
        public void ShowPausePopup(OnClosePopup callback)
        {
            // 各種情報の設定
            closeCallback = callback;
            BattleUserState state = Singleton<BattleUserState>.Instance;
            Battle battle = state.Constant.Battle;
            Round round = state.CurrentRound;
            sceneParams["WinText"] = Singleton<BattleUIManager>.Instance.GetWinCondtionText(round);
            sceneParams["LoseTexts"] = Singleton<BattleUIManager>.Instance.GetLoseCondtionTexts(battle);
            // Saved before switching to Stop, so closing can restore whatever speed was active.
            prevType = Singleton<BattleGameTimeController>.Instance.SpeedType;
            // 一時停止
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;
            // SE
            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Pause);
            // 表示
            pausePopup = ShowPopups<PausePopup>();
            pausePopup.OnClickGiveUpCallback += this.OnClickGiveUp;
            pausePopup.OnClickResumeCallback += this.OnClickResume;
        }

        /// <summary>
        /// 一時停止ダイアログを閉じる
        /// </summary>
        /// <param name="bRetire">リタイアかどうか</param>
        private void ClosePausePopup(bool bRetire)
        {
            // Restores the speed and calls the close callback once, then clears the callback so a
            // repeat close does not report twice.
            Action colsePopupCallBack = () => {
                Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
                if (closeCallback != null)
                {
                    closeCallback(bRetire);
                    closeCallback = null;
                }
            };
            // A retire reports right away without waiting for the hide animation; a resume waits
            // until the popup has finished hiding.
            if (bRetire == true)
            {
                ClosePopup(pausePopup);
                colsePopupCallBack();
            }
            else
            {
                ClosePopup(pausePopup, colsePopupCallBack);
            }

            // The field is cleared at once even while hiding continues; the hide callback in
            // ClosePopup keeps its own reference.
            pausePopup = null;
        }

        /// <summary>
        /// 一時停止ダイアログでリタイアが選択されたときの処理
        /// </summary>
        private void OnClickGiveUp()
        {
            // SE
            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.No);

            // リタイアウィンドウの表示
            ShowRetirePopups(bOk =>
            {
                // On cancel the pause popup stays open and the retire popup closes itself.
                if (bOk)
                {
                    // リタイアウィンドウで、リタイアボタンが押されたら、一時停止ウィンドウを閉じる
                    ClosePausePopup(true);
                }
            });
        }

        /// <summary>
        /// 一時停止ダイアログでつづけるが選択されたときの処理
        /// </summary>
        private void OnClickResume()
        {
            // Resume clicks are ignored while the retire popup is open, including while it is
            // still hiding after a cancel.
            if (retirePopup != null) { return; }

            // SE
            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Resume);

            // 一時停止ウィンドウを閉じる
            ClosePausePopup(false);        
        }

        /// <summary>
        /// リタイアウィンドウを表示する
        /// </summary>
        public void ShowRetirePopups(Action<bool> callback)
        {
            // A second request while a retire popup exists is dropped, and its callback is never
            // invoked.
            if (retirePopup != null) { return; }

            retirePopup = ShowPopups<RetirePopup>();
            retirePopup.OnClickRetire += (bool bRetire) =>
            {
                Action closePopupCallBack = () =>
                {
                    if (callback != null)
                    {
                        callback(bRetire);
                    }
                    // Cleared only in the close callback, so after a cancel retirePopup stays set
                    // until hiding finishes.
                    retirePopup = null;
                };
                // On retire the popup starts hiding and the answer is passed on at once; on cancel
                // the answer waits for the hide to finish.
                if (bRetire== true)
                {
                    ClosePopup(retirePopup);
                    closePopupCallBack();
                }
                else
                {
                    ClosePopup(retirePopup, closePopupCallBack);
                }
            };
        }

        /// <summary>
        /// 敗北ウィンドウを表示する
        /// </summary>
        public void ShowDefeatPopup(OnClosePopup callback)
        {
            // 各種情報の設定
            closeCallback = callback;
            prevType = Singleton<BattleGameTimeController>.Instance.SpeedType;

            // 一時停止
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;

            // 表示
            defeatPopup = ShowPopups<DefeatPopup>();
            defeatPopup.OnClickGiveUpCallback += this.OnClickGiveUpDefeat;
            defeatPopup.OnClickContinueCallback += this.OnClickResumeDefeat;             
        }

        /// <summary>
        /// 敗北ウィンドウであきらめるが選択されたときの処理
        /// </summary>
        private void OnClickGiveUpDefeat()
        {
            // SE
            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.No);

            // リタイアウィンドウの表示
            ShowRetirePopups(bOk =>
            {
                if (bOk)
                {
                    // リタイアウィンドウで、リタイアボタンが押されたら、敗北ウィンドウを閉じる
                    ClosePopup(defeatPopup);
                    // The speed saved when the defeat popup opened is restored right away, without
                    // waiting for the hide.
                    Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
                    if (closeCallback != null)
                    {
                        closeCallback(true);
                    }
                }
            });
        }

        private void OnClickResumeDefeat()
        {
            if (retirePopup != null) { return; }

            // SE
            Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Yes);
            // The continue cost is read from the "battle_continue_coin" constant. With a cost of
            // 5, a balance of exactly 5 passes; this method only checks the balance.
            int continueCoin = App.Data.Constant.GetIntValue("battle_continue_coin");
            if (UserData.OwnUser.coin >= continueCoin)
            {
                ClosePopup(defeatPopup, () =>
                {
                    Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
                    if (closeCallback != null)
                    {
                        // バトルを続ける
                        closeCallback(false);
                    }
                });
            }
            else
            {
                // Without enough coins, the payment coroutine runs on this MonoBehaviour and the
                // defeat popup stays open.
                base.StartCoroutine(Singleton<IAPManager>.Instance.StartPayment());
            }
        }

        /// <summary>
        /// 勝利ウィンドウを表示する
        /// </summary>
        public void ShowWinPopup(App.Service.ResponseBattleWin battleWin, OnClosePopup callback)
        {
            // 各種情報の設定
            closeCallback = callback;
            prevType = Singleton<BattleGameTimeController>.Instance.SpeedType;

            // 一時停止
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;

            // パラメータ
            sceneParams["BattleWin"] = battleWin;

            // 表示
            winPopup = ShowPopups<WinPopup>();
            winPopup.OnClickConfirmCallback += this.OnClickConfirmWin;
        }

        /// <summary>
        /// 勝利ウィンドウで、報酬画面へ進むボタンが選択されたときの処理
        /// </summary>
        private void OnClickConfirmWin()
        {
            // The speed restore and the report wait until the win popup has finished hiding.
            ClosePopup(winPopup, () => {

                Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
                if (closeCallback != null)
                {
                    closeCallback(true);
                }
            });
        }

        /// <summary>
        /// 報酬ウィンドウを表示する
        /// </summary>
        public void ShowBonusPopup(App.Service.ResponseBattleWin battleWin, OnClosePopup callback)
        {
            // 各種情報の設定
            closeCallback = callback;
            prevType = Singleton<BattleGameTimeController>.Instance.SpeedType;

            // 一時停止
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;

            // パラメータ
            sceneParams["BattleWin"] = battleWin;

            // 表示
            bonusPopup = ShowPopups<BonusPopup>();
            bonusPopup.OnClickConfirmCallback += this.OnClickConfirmBonus;
        }

        /// <summary>
        /// 報酬ウィンドウで、結果画面へ進むボタンが選択されたときの処理
        /// </summary>
        private void OnClickConfirmBonus()
        {
            // Unlike the win popup, this reports immediately while the reward popup is still
            // hiding.
            ClosePopup(bonusPopup);

            Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
            if (closeCallback != null)
            {
                closeCallback(true);
            }
        }

        /// <summary>
        /// 専用バトル報酬ウィンドウを表示する
        /// </summary>
        public void ShowEventResultPopup(App.Service.ResponseBattleWin battleWin, OnClosePopup callback)
        {
            // 各種情報の設定
            closeCallback = callback;
            prevType = Singleton<BattleGameTimeController>.Instance.SpeedType;

            // 一時停止
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;

            // パラメータ
            sceneParams["BattleWin"] = battleWin;

            // 表示
            eventResultPopup = ShowPopups<EventResultPopup>();
            eventResultPopup.onClickConfirmCallback += OnClickConfirmEventResult;
        }

        /// <summary>
        /// 専用バトル報酬ウィンドウで、結果画面へ進むボタンが選択されたときの処理
        /// </summary>
        private void OnClickConfirmEventResult()
        {
            // Reports immediately as well, without waiting for the hide to finish.
            ClosePopup(eventResultPopup);

            Singleton<BattleGameTimeController>.Instance.SpeedType = prevType;
            if (closeCallback != null)
            {
                closeCallback(true);
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        private void OnDestroy()
        {
            // Only drops references; any popup still open is neither hidden nor destroyed here.
            pausePopup = null;
            retirePopup = null;
            defeatPopup = null;
            winPopup = null;
            bonusPopup = null;
            eventResultPopup = null;

            closeCallback = null;
            sceneParams = null;
        }
    }
}
