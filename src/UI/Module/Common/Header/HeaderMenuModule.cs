/*
 * Runs the top header bar: the player's nickname, rank and experience gauge, the AP value with its
 * gauge and recovery countdown, and the coin and cash counts. Its AP, coin, user-icon and menu
 * buttons lead to popups, payment or a menu callback. Initialize wires the buttons, pushes the bar
 * off-screen and subscribes to own-user changes. ShowAnimation and HideAnimation slide the bar in
 * and out while isInAnimation blocks clicks. UpdateParameter reloads user and level data through
 * FetchData and refreshes each display, and Update redraws the AP countdown every frame. Popups
 * are created on first use, closed when hiding starts and destroyed in Destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using App;
using UI.Module.MyData;
using UI.Module.Shop;

namespace UI.Module.Common.Header
{
    public class HeaderMenuModule : ModuleBase
    {
        /// <summary>
        /// アイコンのフォーム
        /// </summary>
        public enum FormType
        {
            None,
            Banner,            // バナーイベント表示
            Minimum            // 最小化
        }

        /// <summary>
        /// ShowAnimation applies this form after the slide-in. HideAnimation always returns the bar
        /// to Minimum.
        /// </summary>
        public FormType initFormType = FormType.Minimum;

        #region member

        /// <summary>
        /// Shows minutes and seconds as two digits each for the AP recovery countdown.
        /// </summary>
        const string RecoverCountLabelFormat = "{0:00}:{1:00}";
        App.Model.User user = new App.Model.User();
        int maxLevel = -1;

        // Text
        [SerializeField]
        Text nicknameText;           // プレイヤー名
        [SerializeField]
        Text rankText;               // ランク
        [SerializeField]
        GameObject expGauge;          // 経験値ゲージ

        // アイコン
        [SerializeField]
        UI.Parts.Common.Icon.IconBase userIcon;         // ユーザーアイコン
        [SerializeField]
        Button userIconImage;     // ユーザーアイコンボタン

        // ステミナ
        [SerializeField]
        Image apIcon;
        [SerializeField]
        Image apIconBurning;
        [SerializeField]
        Text apText;
        [SerializeField]
        Text apMaxText;
        [SerializeField]
        GameObject apGauge;
        [SerializeField]
        Button apButton;

        // ステミナ回復時間
        [SerializeField]
        Text countdownText;
        [SerializeField]
        Transform countCntr;

        // 課金アイテム
        [SerializeField]
        Text coinText;               // コイン数
        [SerializeField]
        Button coinButton;        // 課金ボタン
        [SerializeField]
        Text cashText;               // キャッシュ数

        // メニュー
        [SerializeField]
        Button menuButton;        // メニューボタン 
        [SerializeField]
        Text menuText;               // 遷移先

        UI.Module.Shop.APRecoverConfirmPopup recoverApPopup;
        ConfirmPopup recoverNoneApPopup;
        UI.Module.MyData.MyDataPopup myDataPopup;
        private int buttonEventID;
        /// <summary>
        /// A value of -1 means no AP has been seen yet. The first SetAp call records the current AP
        /// as the baseline and does not flash the gauge.
        /// </summary>
        int beforeAp = -1;

        private Vector3 initialPosition;
        /// <summary>
        /// Guards initialPosition so it is captured only on the first InitialDisplay call, before
        /// any offset is applied. It stays the resting position that ShowAnimation tweens back to.
        /// </summary>
        private bool isInitializedPosition = false;

        // パネルの回復更新用
        protected int recoverSec = 0;

        /// <summary>
        /// Set during the show and hide animations. IsButtonEnable rejects clicks while it is true.
        /// </summary>
        protected bool isInAnimation;

        /// <summary>
        /// Filled in Initialize with the four header buttons so SetActiveButtons can toggle them
        /// together.
        /// </summary>
        List<Button> buttons = new List<Button>();
        private App.Model.Level level;
        private App.Model.Level nextLevel;

        /// <summary>
        /// Invoked by OnMenuButton. The getter is private, so outside code can only assign the
        /// callback, as SetDefaultMenuButton does.
        /// </summary>
        public UnityEngine.Events.UnityAction MenuButtonClickCallback
        {
            private get;
            set;
        }

        public UnityEngine.Events.UnityAction MyDataButtonClickCallback
        {
            private get;
            set;
        }

        /// <summary>
        /// 右上アイコン型変数
        /// </summary>
        private FormType nowFormType = FormType.None;

        /// <summary>マイデータを閉じた時に呼ばれる</summary>
        public System.Action<UI.Module.Common.Popup.PopupBase> onCloseMyDataPopup;

        #endregion

        #region initialize

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Button listeners are added here in code. The same four buttons are gathered into the
            // buttons list below.
            menuButton.onClick.AddListener(OnMenuButton);

            apButton.onClick.AddListener(OnClickEnergyButton);
            coinButton.onClick.AddListener(OnClickPaymentButton);
            userIconImage.onClick.AddListener(OnClickMyDataButton);

            buttons.Clear();
            buttons.Add(apButton);
            buttons.Add(coinButton);
            buttons.Add(userIconImage);
            buttons.Add(menuButton);

            bannerScript.Initialize();

            // Moves the header and side bars to their hidden offsets so ShowAnimation can slide
            // them in.
            InitialDisplay();

            base.Initialize();
            // When hiding starts, OnHideStartCallBack closes any of this module's popups that are
            // open.
            HideStartCallBack = new CallbackEvent(OnHideStartCallBack);
            // Every change to the own user runs UpdateParameter. Destroy removes this handler.
            UserData.OnChangeOwnUser += OnChangeUser;
        }

        public void OnChangeUser()
        {
            UpdateParameter();
        }

        private void OnHideStartCallBack() {
            //  Removeで確認画面が破棄されても親子関係が残っていると子階層のUpdateが動いてしまうので
            //  ここで閉じるようにする
            var list = new Common.Popup.PopupBase[] { recoverApPopup, recoverNoneApPopup, myDataPopup };
            for(int i = 0 ; i < list.Length ; ++i) {
                var popup = list[i];
                if(popup != null && popup.IsShow && popup.gameObject != null) {
                    popup.Hide();
                }
            }
        }

        protected override void OnFinishHide()
        {
            base.OnFinishHide();
        }

        /// <summary>
        /// ユーザーのアイコンを更新
        /// </summary>
        public void UpdateUserIcon()
        {
            if (userIcon == null)
            {
                return;
            }

            // Sets the icon only when the user has a positive icon id that differs from the one
            // already shown.
            if (user != null && user.icon_id > 0 && userIcon.Id != user.icon_id)
            {
                userIcon.SetIcon(user.icon_id);
            }

            // 達成項目に新着のお知らせがあるか
            userIcon.SetVisibleNew(Util.AchievementNoticeIconCheck.CanShowNoticeIcon());
        }

        /// <summary>
        /// 初期表示
        /// </summary>
        protected void InitialDisplay()
        {
            if(isInitializedPosition == false) {
                initialPosition = this.transform.localPosition;
                isInitializedPosition = true;
            }
            // Offsets apply to the current position: the header moves up 250 and each side bar
            // moves 200 outward.
            this.transform.localPosition += new Vector3(0, 250);
            headerSideLeft.transform.localPosition -= new Vector3(200, 0);
            headerSideRight.transform.localPosition += new Vector3(200, 0);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public override void Destroy() {
            base.Destroy();
            // This module creates the popups on demand, so their objects are destroyed here and
            // the references cleared. A later click creates fresh ones.
            var list = new Common.Popup.PopupBase[] { recoverApPopup, recoverNoneApPopup, myDataPopup };
            for(int i = 0 ; i < list.Length ; ++i) {
                var popup = list[i];
                if(popup != null && popup.gameObject != null) {
                    Object.Destroy(popup.gameObject);
                }
            }
            recoverApPopup = null;
            recoverNoneApPopup = null;
            myDataPopup = null;
            UserData.OnChangeOwnUser -= OnChangeUser;
        }

        private void OnDestroy()
        {
            // Unity calls OnDestroy when the object is destroyed, so popup cleanup and event
            // removal also run without an explicit Destroy call.
            Destroy();
        }

        #endregion

        #region animation

        protected override IEnumerator ShowAnimation()
        {
            isInAnimation = true;
            // All three tweens start after 0.2 seconds and run for 0.2 seconds, so the 0.8-second
            // wait below lets them finish before the form changes. The extra second keeps
            // isInAnimation set for a while longer.
            iTween.MoveTo(this.gameObject, iTween.Hash("y", initialPosition.y,
                "time", 0.2f, "easetype", iTween.EaseType.easeOutBack, "isAnchors", true, "delay", 0.2f));
            iTween.MoveTo(headerSideLeft, iTween.Hash("x", -520,
                "time", 0.2f, "easetype", iTween.EaseType.easeInCubic, "isAnchors", true, "delay", 0.2f));
            iTween.MoveTo(headerSideRight, iTween.Hash("x", 520,
                "time", 0.2f, "easetype", iTween.EaseType.easeInCubic, "isAnchors", true, "delay", 0.2f));

            yield return new WaitForSeconds(0.8f);

            // Form設定
            ChangeForm(initFormType);

            yield return new WaitForSeconds(1.0f);

            isInAnimation = false;
        }

        protected override IEnumerator HideAnimation()
        {
            isInAnimation = true;
            // The banner collapses first and gets 0.3 seconds before the header slides up to y
            // 250.
            ChangeForm(FormType.Minimum);
            yield return new WaitForSeconds(0.3f);
            iTween.MoveTo(this.gameObject, iTween.Hash("y", 250,
                "time", 0.5f, "easetype", iTween.EaseType.easeInOutBack, "isAnchors", true));

            yield return new WaitForSeconds(0.2f);
            // InitialDisplay applies the header and side bar offsets again, starting from wherever
            // they are at this moment.
            InitialDisplay();
            isInAnimation = false;
        }
        #endregion

        #region in game

        /// <summary>ボタンが押下できるかどうかを判定する</summary>
        protected bool IsButtonEnable()
        {
            // Clicks are ignored during a scene change and during this module's show or hide
            // animation.
            return SceneManager.Instance.IsSceneChanging == false && isInAnimation == false;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        public void FetchData()
        {
            user = UserData.OwnUser.Clone() as App.Model.User;
            level = App.Data.Level.GetByKey(user.level);
            maxLevel = App.Data.Level.GetMaxLevel();
            // At the maximum level nextLevel stays null, which SetExpGage treats as an empty
            // gauge.
            if (user.level < maxLevel)
            {
                nextLevel = App.Data.Level.GetByKey(user.level + 1);
            }
            else
            {
                nextLevel = null;
            }
            recoverSec = App.Data.Constant.GetIntValue("user_recovery_sec_ap");
        }

        /// <summary>
        /// パラメータ更新
        /// </summary>
        public void UpdateParameter()
        {
            FetchData();

            //hotfix20180110
            if (user == null)
                Debug.LogError("user is null!");

            // Each text is assigned only when it differs from the current value, so unchanged
            // fields are left untouched.
            if (this.nicknameText != null && string.Compare(nicknameText.text, user.nickname) != 0)
            {
                nicknameText.text = user.nickname;
            }

            if (this.rankText != null && string.Compare(rankText.text, user.level.ToString()) != 0)
            {
                rankText.text = user.level.ToString();
            }

            SetExpGage();

            if (this.coinText != null && string.Compare(coinText.text, user.coin.ToString()) != 0)
            {
                coinText.text = user.coin.ToString();
            }

            if (this.cashText != null && string.Compare(cashText.text, user.cash.ToString()) != 0)
            {
                cashText.text = user.cash.ToString();
            }

            SetAp();

            UpdateUserIcon();
        }

        /// <summary>
        /// ステミナ表示ダイアログを表示するためのボタン
        /// </summary>
        public void OnClickEnergyButton()
        {
            if (IsButtonEnable() == false) return;

            // At the AP limit, only a message popup saying AP is already full is shown. Otherwise
            // the recovery confirmation popup opens. Both popups are created on first use and
            // reused afterwards.
            if (user.IsLimitAp())
            {
                if (this.recoverNoneApPopup == null)
                {
                    recoverNoneApPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
                    recoverNoneApPopup.name = "recoverNoneApPopup";
                }

                var ht = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
                ht.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("SHOP_AP_RECOVER_ALREADY_MAX_LABEL"));
                SceneManager.Instance.AddPopup(this.recoverNoneApPopup, LocaleTextManager.Instance.GetText("SHOP_AP_RECOVER_CONFIRM"), null, ht);
            }
            else
            {
                if (this.recoverApPopup == null)
                {
                    recoverApPopup = (ModuleFactory.CreateModule<APRecoverConfirmPopup>());
                }
                SceneManager.Instance.AddPopup(this.recoverApPopup, LocaleTextManager.Instance.GetText("SHOP_AP_RECOVER_CONFIRM"), null);
            }
        }

        /// <summary>
        /// 課金ボタン押下時
        /// </summary>
        public void OnClickPaymentButton()
        {
            if (IsButtonEnable() == false) return;
            // Payment runs as a coroutine on this module, so Unity stops it if this object is
            // deactivated or destroyed.
            StartCoroutine(IAPManager.Instance.StartPayment());
        }

        /// <summary>
        /// ユーザーのアイコンを押下
        /// </summary>
        private void OnClickMyDataButton()
        {
            ShowMyDataPopup(MyDataPopup.ContentType.None);
        }

        /// <summary>
        /// マイデータ画面の表示
        /// </summary>
        public void ShowMyDataPopup(MyDataPopup.ContentType target = MyDataPopup.ContentType.None)
        {
            if (IsButtonEnable() == false) return;

            if (this.myDataPopup == null)
            {
                myDataPopup = (ModuleFactory.CreateModule<MyDataPopup>());
                // When the popup finishes hiding, the user icon and its notice badge are
                // refreshed.
                myDataPopup.HideFinishCallBack = new CallbackEvent(() => {
                    UpdateUserIcon();
                });
            }

            // ContentTypeNoneの場合は「お知らせ」ボタンの有無によって画面を変更する
            if (target == MyDataPopup.ContentType.None)
            {
                // 「お知らせ」が存在する場合
                if (Util.AchievementNoticeIconCheck.CanShowNoticeIcon())
                {
                    target = MyDataPopup.ContentType.Daily;
                }
                // 「お知らせ」が存在しない場合はプロフィールを表示
                else
                {
                    target = MyDataPopup.ContentType.Profile;
                }
            }

            var ht = new System.Collections.Hashtable();
            ht.Add("ContentType", target);

            // Reassigned on every call, so the callback selects the tab for this call's target,
            // using the enum value cast to int as the tab index.
            myDataPopup.ShowFinishCallBack = new CallbackEvent(() =>
            {
                myDataPopup.SelectTab((int)target);
            });

            // ポップアップの表示
            SceneManager.Instance.AddPopup(this.myDataPopup, LocaleTextManager.Instance.GetText("MYDATA_POPUP_TITLE"), onCloseMyDataPopup, ht);
        }

        /// <summary>メニューボタン押下時のイベント</summary>
        public void OnMenuButton()
        {
            if (IsButtonEnable() == false) return;

            if (MenuButtonClickCallback != null)
            {
                MenuButtonClickCallback();
            }
        }

        /// <summary>
        /// 経験値グージを設定
        /// </summary>
        private void SetExpGage()
        {
            if (expGauge == null)
            {
                return;
            }

            float expRate = 0f;

            // The rate is progress within the current level. For example, level exp 100, next
            // level 300 and user exp 250 give 150 / 200 = 0.75. At max level the rate stays 0, and
            // Min caps the scale at 1.
            if (nextLevel != null)
            {
                var maxExp = nextLevel.exp;
                expRate = (user.exp - level.exp) / (float)(maxExp - level.exp);
            }

            this.expGauge.transform.localScale = new Vector3(Mathf.Min(expRate, 1f), 1);
        }

        /// <summary>
        /// ステミナ表示を設定
        /// </summary>
        private void SetAp()
        {

            if (apIcon != null && apIconBurning != null)
            {
                // The burning icon replaces the normal one whenever the burning_time_boost
                // constant exists.
                var isBurning = App.Data.Constant.IsExist("burning_time_boost");

                apIcon.enabled = !isBurning;
                apIconBurning.enabled = isBurning;
            }

            if (apText != null && apMaxText != null)
            {
                apText.text = user.ap.ToString();

                // 最大値を超えている場合は色を変える
                apText.color = (user.IsOverMaxAp()) ? Color.red : Color.white;

                apMaxText.text = string.Format("/{0}", user.GetMaxAP());
            }

            // ゲージの設定

            if (this.apGauge != null && level != null)
            {
                if (beforeAp == -1)
                {
                    beforeAp = user.ap;
                }

                // The gauge fill is capped at full: with a maximum of 60, AP 45 gives 0.75 and AP
                // 70 gives 1.
                var gaugeValue = (float)Mathf.Min(user.ap, user.GetMaxAP()) / user.GetMaxAP();

                // A rise in AP since the last call makes the gauge flash. Each call starts a new
                // scale tween coroutine.
                if (user.ap > beforeAp)
                {
                    StartCoroutine(ApRecoveryAnimation(gaugeValue, true));
                }
                else
                {
                    StartCoroutine(ApRecoveryAnimation(gaugeValue, false));
                }

                beforeAp = user.ap;

            }
        }

        private IEnumerator ApRecoveryAnimation(float scaleX, bool isFlash)
        {
            iTween.ScaleTo(apGauge, iTween.Hash("x", scaleX, "time", 1.5f, "isAnchors", true));

            if (isFlash)
            {
                // Runs three fade-out and fade-in cycles of 0.75 seconds per fade, 4.5 seconds in
                // all. They play one after another because each is awaited.
                var executeCount = 3;
                while (executeCount > 0)
                {
                    yield return StartCoroutine(ApFlashTween());
                    executeCount--;
                }
            }
        }

        private IEnumerator ApFlashTween()
        {
            var animeTime = 0.75f;
            iTween.ColorTo(apGauge, iTween.Hash("a", 0, "time", animeTime));

            yield return new WaitForSeconds(animeTime);
            iTween.ColorTo(apGauge, iTween.Hash("a", 1, "time", animeTime));

            yield return new WaitForSeconds(animeTime);
        }

        /// <summary>メニューのボタンの文言を設定する。</summary>
        public void SetMenuButtonText(string text)
        {
            menuText.text = text;
        }

        /// <summary>デフォルトのメニュー設定に戻す。</summary>
        public void SetDefaultMenuButton()
        {
            SetMenuButtonText(LocaleTextManager.Instance.GetText("HEADER_BUTTON_MYPAGE"));
            // The default action plays the click sound and moves to the MyPage scene with a wipe
            // effect.
            MenuButtonClickCallback = () =>
            {
                SoundManager.Instance.PlaySE(SeId.Click);
                SceneManager.Instance.NextScene(SceneLabel.MyPage, true, TransitionEffect.EffectType.Wipe);
            };
        }

        /// <summary>押下可能状態を設定する</summary>
        public void SetActiveButtons(bool active)
        {
            foreach (var button in buttons)
            {
                button.interactable = active;
            }
        }

        /// <summary>
        /// バナー形状の変更
        /// </summary>
        public void ChangeForm(FormType nextForm)
        {
            // The banner is shown when switching to Banner from any other form. It is hidden only
            // when going from Banner to Minimum, and switching to None only records the form.
            if (nowFormType == nextForm) { return; }

            if (nextForm == FormType.Banner)
            {
                this.bannerScript.Show();
            }
            else if (nextForm == FormType.Minimum && nowFormType == FormType.Banner)
            {
                this.bannerScript.Hide();
            }

            nowFormType = nextForm;
        }

        #endregion

        #region private method

        private void Update()
        {
            // Nothing updates per frame until initialization has run and FetchData has loaded a
            // user and a level.
            if (!IsInitialize)
            {
                return;
            }

            if (user == null || level == null)
            {
                return;
            }


            UpdateApText();
        }

        /// <summary>
        /// APのテキストを更新
        /// </summary>
        private void UpdateApText()
        {
            // At max AP the countdown is hidden. Below max it is reactivated, but only if it is
            // currently inactive.
            if (user.IsMaxAp())
            {
                this.countCntr.gameObject.SetActive(false);
                return;
            }
            else
            {
                if ((this.countCntr.gameObject.activeSelf) == false)
                {
                    this.countCntr.gameObject.SetActive(true);
                }
            }

            //次の回復までのTimeSpan
            var span = user.GetRecoverApSec();
            // With 125 seconds to the next recovery, the two parts are 2 and 5, shown as 02:05.
            var countText = string.Format(RecoverCountLabelFormat, span / 60, span % 60);
            countdownText.text = countText;
        }
        #endregion

        #region 右側の白いバー関連
        [SerializeField]
        GameObject headerSideLeft;
        [SerializeField]
        GameObject headerSideRight;
        #endregion

        #region bannerScript
        [SerializeField]
        BannerModule bannerScript;
        #endregion
    }
}
