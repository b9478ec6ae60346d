/*
 * Drives the footer navigation bar of five buttons. Initialize binds each click to NextScene with
 * its target scene, clears every highlight, parks the bar 150 units below and subscribes to user
 * changes. NextScene refuses clicks during a transition, on the current scene or after a detected
 * day change, then asks the optional onCheckNextScene hook before highlighting the button and
 * requesting the scene. SwitchButton keeps at most one button highlighted through
 * prevButtonObject, and UpdateButton calls it for the current scene so that other routes into a
 * scene stay in sync. The gasha notice icon is refreshed on user changes and after showing, and
 * hidden after hiding.
 */
using App;
using App.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Scene;
using UI.TransitionEffect;

namespace UI.Module.Common
{
    public class FooterMenuModule : ModuleBase
    {
        /// <summary>
        /// Filled by Initialize with the five buttons in footer order; SetActiveButtons toggles
        /// interactable on each of them.
        /// </summary>
        private List<Button> buttons = new List<Button>();
        /// <summary>
        /// Optional veto hook. NextScene passes it the clicked button and proceeds only on true. It
        /// is cleared after one successful transition, so a caller that wants a check must set it
        /// again each time.
        /// </summary>
        public Func<Button, bool> onCheckNextScene;

        /// <summary>
        /// Inspector-assigned parts of one footer button. When selected, useBg and useText fade in
        /// and the lights blink. noticeIcon is only ever shown for the gasha button.
        /// </summary>
        [Serializable]
        private class FooterButton
        {
            public Button button;                  //操作ボタン 
            public GameObject useBg;          //切り替わる背景
            public GameObject useText;        //切り替わるテキスト
            public GameObject leftLight;      //左のライト
            public GameObject rightLight;     //右のライト
            public GameObject noticeIcon;     //ガチャ用の通知アイコン
        }
        //各ボタンオブジェクト
        [SerializeField] private FooterButton battleButtonObject;
        [SerializeField] private FooterButton riderButtonObject;
        [SerializeField] private FooterButton commandButtonObject;
        [SerializeField] private FooterButton gashaButtonObject;
        [SerializeField] private FooterButton otherButtonObject;

        //前に選択されたボタン
        private FooterButton prevButtonObject;

        /// <summary>
        /// 初期化.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            //紐づけ
            battleButtonObject.button.onClick.AddListener(OnBattleButton);
            riderButtonObject.button.onClick.AddListener(OnRiderButton);
            commandButtonObject.button.onClick.AddListener(OnCommandButton);
            gashaButtonObject.button.onClick.AddListener(OnGashaButton);
            otherButtonObject.button.onClick.AddListener(OnOtherButton);

            // Every button starts fully unhighlighted; a highlight appears only once SwitchButton
            // runs through a click or UpdateButton.
            InitAnimationButton(battleButtonObject);
            InitAnimationButton(riderButtonObject);
            InitAnimationButton(commandButtonObject);
            InitAnimationButton(gashaButtonObject);
            InitAnimationButton(otherButtonObject);

            //--解放--//
            buttons.Clear();
            // The list is cleared first so it holds exactly these five buttons.
            buttons.Add(battleButtonObject.button);
            buttons.Add(riderButtonObject.button);
            buttons.Add(commandButtonObject.button);
            buttons.Add(gashaButtonObject.button);
            buttons.Add(otherButtonObject.button);

            // The bar starts at -150, the same y that HideAnimation moves to, so the first
            // ShowAnimation slides it up from off screen.
            RectTransform.anchoredPosition3D = new Vector3(0f, -150f);

            // Assigned to the base-class show and hide finish callbacks: the notice icon is
            // refreshed after showing and turned off after hiding.
            ShowFinishCallBack = OnShowFinishCallBack;
            HideFinishCallBack = OnHideFinishCallBack;

            // Paired with the unsubscribe in OnDestroy; without it the event would keep referring
            // to this footer after it is destroyed.
            UserData.OnChangeOwnUser += OnChangeUser;
        }

        private void OnChangeUser()
        {
            TryShowGashaNoticeIcon();
        }

        private void TryShowGashaNoticeIcon()
        {
            // Skipped while hidden; OnShowFinishCallBack runs this again once the bar is shown, so
            // a change made while hidden is still picked up.
            if (!IsShow)
            {
                return;
            }
            // The icon is shown when last_gasha_pay_only_date is not the same app day as now. For
            // example, a date from yesterday turns it on today, and one from today turns it off.
            gashaButtonObject.noticeIcon.SetActive(!AppTime.IsSameAppDay(UserData.OwnUser.last_gasha_pay_only_date));
        }

        //全ての画面の決定ボタンを押させないようにする
        public void SetActiveButtons(bool active)
        {
            // Only interactable changes; highlights and click listeners stay as they are.
            foreach(Button button in buttons)
            {
                button.interactable = active;
            }
        }

        //表示アニメーション (Y座標を0↑にする)
        protected override IEnumerator ShowAnimation()
        {
            // Tweens the anchored y to 0 over 0.5 s. The wait below matches the tween time, so the
            // coroutine ends when the slide does.
            iTween.MoveTo(gameObject,
                iTween.Hash(
                    "y", 0,
                    "time", 0.5f,
                    "easetype", iTween.EaseType.easeOutExpo,
                    "isAnchors", true,
                    "oncomplete", "onStartCallBack",
                    "oncompletetarget", gameObject
                )
             );
            yield return new WaitForSeconds(0.5f);
        }

        private void OnShowFinishCallBack()
        {
            TryShowGashaNoticeIcon();
        }

        //非表示アニメーション (Y座標を0↓にして画面から消える)
        protected override IEnumerator HideAnimation()
        {
            // Slides back to -150, the hidden position Initialize sets, using iTween's default
            // easing because no easetype is given.
            iTween.MoveTo(gameObject,
                iTween.Hash(
                    "y", -150f,
                    "time", 0.5f,
                    "isAnchors", true,
                    "oncomplete", "onStopCallBack",
                    "oncompletetarget", gameObject
                )
            );
            yield return new WaitForSeconds(0.5f);
        }

        private void OnHideFinishCallBack()
        {
            // It reappears only through TryShowGashaNoticeIcon, after the next show or user
            // change.
            gashaButtonObject.noticeIcon.SetActive(false);
        }

        private void OnDestroy()
        {
            UserData.OnChangeOwnUser -= OnChangeUser;
        }

        //---ボタンアニメーション---//
        //各ボタンの初期化 (全部なしの状態にする)
        private void InitAnimationButton(FooterButton buttonObject)
        {
            // useBg and useText are used without a null check, while the lights and noticeIcon may
            // be absent. A zero duration makes the clear colour apply at once.
            if (buttonObject == null)
            {
                return;
            }

            iTween.ColorTo(buttonObject.useBg, Color.clear, 0f);
            iTween.ColorTo(buttonObject.useText, Color.clear, 0f);
            if (buttonObject.leftLight != null)
            {
                iTween.ColorTo(buttonObject.leftLight, Color.clear, 0f);
            }
            if (buttonObject.rightLight != null)
            {
                iTween.ColorTo(buttonObject.rightLight, Color.clear, 0f);
            }
            if (buttonObject.noticeIcon != null)
            {
                buttonObject.noticeIcon.SetActive(false);
            }
        }

        //選択したボタンのアニメーション
        private void OnAnimationButton(FooterButton buttonObject)
        {
            if (buttonObject == null)
            {
                return;
            }

            // Background and text fade in over 0.2 s while each light blinks separately.
            iTween.ColorTo(buttonObject.useBg, Color.white, 0.2f);
            iTween.ColorTo(buttonObject.useText, Color.white, 0.2f);

            // Each light gets five back-to-back tweens of t seconds with delays 0, 0.025, 0.05,
            // 0.075 and 0.1, alternating white, clear, white, clear, white. The last one ends at
            // 0.125 s and leaves the light on.
            var t = 0.025f;
            if (buttonObject.leftLight != null)
            {
                var d = 0f;
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.clear,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.clear,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
            }
            if (buttonObject.rightLight != null)
            {
                // Same five-step sequence as the left light with the same delays, so both lights
                // flash in step.
                var d = 0f;
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.clear,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.clear,
                    "time", t,
                    "delay", d
                    ));
                d += t;
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.white,
                    "time", t,
                    "delay", d
                    ));
            }
        }

        private void OffAnimationButton(FooterButton buttonObject)     //変える画面の前のボタン
        {
            if (buttonObject == null)
            {
                return;
            }

            // The background clears in 0.1 s, faster than the text and lights at 0.2 s. A null
            // argument, as on the very first switch, does nothing.
            iTween.ColorTo(buttonObject.useBg, Color.clear, 0.1f);
            iTween.ColorTo(buttonObject.useText, Color.clear, 0.2f);
            if (buttonObject.leftLight != null)
            {
                iTween.ColorTo(buttonObject.leftLight, iTween.Hash(
                    "color", Color.clear,
                    "time", 0.2f
                    ));
            }
            if (buttonObject.rightLight != null)
            {
                iTween.ColorTo(buttonObject.rightLight, iTween.Hash(
                    "color", Color.clear,
                    "time", 0.2f
                    ));
            }
        }

        private void SwitchButton(FooterButton footerButton)
        {
            // Choosing the already highlighted button does nothing, so it does not blink again.
            // Otherwise the old button dims, the new one lights up and is remembered.
            // prevButtonObject is null before the first switch.
            if(prevButtonObject == footerButton)
            {
                return;
            }
            //Onの前のシーンのボタンをOff
            OffAnimationButton(prevButtonObject);
            //選択したボタンのアニメーション
            OnAnimationButton(footerButton);
            //おしたら記憶。
            prevButtonObject = footerButton;
        }

        /// <summary>
        /// アニメーションボタンの記述
        /// </summary>
        public void UpdateButton()
        {
            // Maps the current scene to its footer button. All listed rider scenes light the rider
            // button, and both Gasha and Shop light the gasha button. Any scene not listed leaves
            // the current highlight unchanged.
            switch (SceneManager.Instance.NowScene)
            {
                //画面とに対応
                case SceneLabel.QuestSelect:
                    SwitchButton(battleButtonObject);
                    break;

                case SceneLabel.Rider:
                case SceneLabel.RiderDeck:
                case SceneLabel.RiderPowerup:
                case SceneLabel.RiderEvolution:
                case SceneLabel.RiderSell:
                case SceneLabel.RiderEmblemCreate:
                case SceneLabel.RiderEmblemEquip:
                case SceneLabel.RiderDliverEnhance:
                case SceneLabel.RiderSpecialSkillEvolution:
                case SceneLabel.RiderSpecialSkillEvolutionPlay:
                case SceneLabel.RiderSpecialSkillEvolutionResult:
                    SwitchButton(riderButtonObject);
                    break;

                case SceneLabel.MyPage:
                    SwitchButton(commandButtonObject);
                    break;

                case SceneLabel.Gasha:      //ガチャ・ショップを選択
                case SceneLabel.Shop:
                    SwitchButton(gashaButtonObject);
                    break;

                case SceneLabel.Other:
                    SwitchButton(otherButtonObject);
                    break;
            }
        }


        //シーン切り替えをする為のボタンの処理
        private void NextScene(SceneLabel scene, FooterButton clickButton)
        {
            //既に遷移中の場合は何もしない、ユーザの選択シーンと同じ場合
            if (SceneManager.Instance.IsSceneChanging || (SceneManager.Instance.NowScene == scene))
            {
                // A click during a transition, or on the scene already shown, only plays the
                // unselectable sound.
                SoundManager.Instance.PlaySE(SeId.Unselectable);
                return;
            }

            ///////デイリーリセット////////////////////
            if (GameManager.Instance.NextDayChanged())
            {
                // When NextDayChanged reports true, the click is dropped with no sound and no
                // change to the highlight.
                return;
            }

            // A null hook allows every transition; a false answer from the hook blocks it and
            // plays the unselectable sound.
            if ((onCheckNextScene == null) || onCheckNextScene(clickButton.button))
            {
                // The highlight switches before the scene request, so a later UpdateButton for
                // this scene finds it already set and does nothing.
                SwitchButton(clickButton);
                SceneManager.Instance.NextScene(scene, true, EffectType.Wipe);         //次のシーンに遷移
                onCheckNextScene = null;
                SoundManager.Instance.PlaySE(SeId.Click);
            }
            else
            {
                SoundManager.Instance.PlaySE(SeId.Unselectable);
            }
        }

        //次のシーンを引数に持たせて
        private void OnBattleButton()    //バトル用選ばれたフッター
        {
            NextScene(SceneLabel.QuestSelect, battleButtonObject);       //次のシーンに遷移
        }
        private void OnRiderButton()     //ライダー用
        {
            NextScene(SceneLabel.Rider, riderButtonObject);
        }
        private void OnCommandButton()   //マイページ(MyCommand)
        {
            NextScene(SceneLabel.MyPage, commandButtonObject);
        }
        private void OnGashaButton()     //ショップ
        {
            // The button opens Gasha, but UpdateButton also maps Shop to this button, so reaching
            // either scene keeps it lit.
            NextScene(SceneLabel.Gasha, gashaButtonObject);
        }
        private void OnOtherButton()     //その他(設定やら)
        {
            NextScene(SceneLabel.Other, otherButtonObject);
        }
    }
}
