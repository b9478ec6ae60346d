/*
 * Plays the event result screen after a won battle: event points gained, a gauge filling toward
 * the next reward thresholds, the reward items reached, and a rival's health and outcome.
 * UpdateView reads "UserState" and "BattleWin" from a Hashtable and builds an ordered list of
 * threshold entries: the rewards earned in this battle first, then the upcoming next_rewards, or
 * one empty placeholder if there are none. It spawns one next-reward item per entry and fills the
 * rival panel. Playback is a state machine in which SetState stores an AnimState and runs its
 * callback from stateChangeCallback, and iTween completion messages move ShowGainEp → UpdateEp ↔
 * GainRewardItem → UpdateRivalStatus → UpdateRivalStatusResult → EventResulCompleted. Initialize
 * must run before UpdateView and before showing, because it builds that callback table. Once
 * shown, taps either skip one step or jump to the end, and after completion OnClickOK invokes
 * onClickConfirmCallback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace UI.Module.Battle
{
    public class EventResultPopup : UI.Module.Common.Popup.PopupBase
    {
        /// <summary>
        /// Pairs a Text with an int. Setting number formats the value through the localized format
        /// string stored under localTextKey and writes the result to numberText, so numberText must
        /// be assigned before any set. The getter returns the last value set and does not read the
        /// Text back.
        /// </summary>
        [Serializable]
        public class EventNumberText
        {
            public UnityEngine.UI.Text numberText;
            int numberValue = 0;
            [SerializeField]
            string localTextKey = "BATTLE_EVENTRESULT_COMMON_DISPNUMBER";
            public int number {
                get {return numberValue;}
                set {
                    numberValue = value;
                    numberText.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText(localTextKey), value);
                }
            }
        }

        /// <summary>
        /// One entry on the reward track: nextPoint is the total-EP threshold, reward is null for
        /// the placeholder entry, and nextRewardItem is the UI item UpdateView spawns for the
        /// entry.
        /// </summary>
        public class EventPointReward
        {
            public int nextPoint;
            public App.Model.Reward reward;
            public UIEventResultNextRewardItem nextRewardItem;
        }

        [Header("各セクション親子関係　prefab設定前提")]

        [SerializeField]
        GameObject gaugeRoot;
        [SerializeField]
        GameObject raivalRoot;
        [SerializeField]
        GameObject rewardRoot;


        [SerializeField]
        GameObject epTextRoot;
        [SerializeField]
        EventNumberText epText;
        [SerializeField]
        UnityEngine.UI.Image imgEPGaugeBody;
        [SerializeField]
        EventNumberText plusEP;
        [SerializeField]
        GameObject remainRoot;
        [SerializeField]
        EventNumberText remainEpText;
        [SerializeField, Header("epGauge関係　prefab設定前提")]
        float gaugeAnimTime = 1.0f;
        [SerializeField]
        float gaugeAnimTimeMin = 0.25f;
        [SerializeField]
        float nextEPTextAnimTime = 0.5f;
        [SerializeField]
        float nextEPTextAnimOffset = 10.0f;

        [Header("NextReward関係　prefab設定前提")]
        [SerializeField]
        GameObject nextRewardPrefab;
        [SerializeField]
        GameObject nextRewardIconPrefab;
        [SerializeField]
        GameObject nextRewardNode;


        [SerializeField,Header("Rival Status関係　prefab設定前提")]
        GameObject rivalIconContentPrefab;
        [SerializeField]
        GameObject rivalIconBase;
        [SerializeField]
        UnityEngine.UI.Image imgRivalHealthGaugeBody;
        [SerializeField]
        UnityEngine.UI.Text rivalNameText;
        [SerializeField]
        UnityEngine.UI.Text rivalLevelText;
        [SerializeField]
        EventNumberText rivalDamageNumText;
        [SerializeField]
        EventNumberText rivalHealthNumText;
        [SerializeField]
        GameObject rivalRemainingTime;
        [SerializeField]
        UnityEngine.UI.Text rivalRemainingTimeText;
        [SerializeField]
        GameObject rivalResultDefeated;
        [SerializeField]
        GameObject rivalResultTimeOut;
        [SerializeField]
        GameObject rivalResultEncount;
        [SerializeField]
        int rivalStatusAnimeScale;
        [SerializeField]
        float rivalStatusAnimeTIme;
        [SerializeField]
        float rivalHealthGaugeAnimeTime;

        [Header("その他　prefab設定前提")]
        [SerializeField]
        GameObject anyTapButton;

        [SerializeField,Header("その他 ")]
        AnimState state;
        /// <summary>
        /// Entries in threshold order. Earned rewards occupy indices 0 to eventRewardCount-1, and
        /// upcoming ones follow.
        /// </summary>
        List<EventPointReward> eventPointRewardList = null;
        /// <summary>
        /// ep is the total after the battle, startEp the total before it, and gainEp their
        /// difference.
        /// </summary>
        int ep;
        int startEp;
        int gainEp;
        int epGaugeLength;

        /// <summary>
        /// Fill fractions (0..1) for the gauge segment currently shown: where it starts, where it
        /// ends, and (in epGauge) where it is now.
        /// </summary>
        float startEpGaugeRate;
        float endEpGaugeRate;
        float remainEpGauge;

        /// <summary>
        /// EP values that the remaining-EP text counts between while the gauge animates.
        /// </summary>
        int epGaugeStart;
        int epGaugeEnd;
        float epGauge;
        Vector3 plusEPInitPos;

        /// <summary>
        /// eventRewardDispCount is the index of the entry whose segment is on screen.
        /// eventRewardCount is how many entries were earned in this battle.
        /// </summary>
        int eventRewardDispCount;
        int eventRewardCount;

        int rivalDamage;
        int rivalRemainHealth;
        int rivalMaxHealth;
        /// <summary>
        /// Rival health before this battle's damage; the health gauge animates from here down to
        /// rivalRemainHealth.
        /// </summary>
        int remainHealthBefore;
        App.Model.UserFeatureRival.State rivalState;

        UI.Parts.Common.Icon.IconContent rivalIconContent;
        bool isShowFinish;
        /// <summary>
        /// Indexed by (int)AnimState, so its order must match the enum.
        /// </summary>
        System.Action[] stateChangeCallback;

        /// <summary>
        /// Number of upcoming items visible at once. When the current item is collected, the item
        /// this far ahead is brought in.
        /// </summary>
        const int nextRewardsMax = 2;

        /// <summary>
        /// Declaration order is used both as the stateChangeCallback index and in &gt;=
        /// comparisons.
        /// </summary>
        private enum AnimState
        {
            None,
            ShowGainEp,
            UpdateEp,
            GainRewardItem,
            UpdateRivalStatus,
            UpdateRivalStatusResult,
            EventResulCompleted
        }

        public event System.Action onClickConfirmCallback;
        
        /// <summary>
        /// The state is stored before its callback runs. A callback that calls SetState again nests
        /// inside this call, and the innermost state is the one left stored. The None slot has no
        /// callback.
        /// </summary>
        void SetState(AnimState state)
        {
            this.state = state;
            if (stateChangeCallback[(int)state] != null)
            {
                stateChangeCallback[(int)state]();
            }
        }
        /// <summary>
        /// Resets per-show data. plusEPInitPos is captured here, before EpTextFadeIn shifts the
        /// text, so that ForceCompleteShowGainEp can restore the text to this position.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            stateChangeCallback = new Action[]
            {
                null,
                OnShowGainEp,
                OnUpdateEp,
                OnGainRewardItem,
                OnShowRivalStatus,
                OnUpdateRivalStatusResult,
                OnEventResultCompleted
            };
            SetState(AnimState.None);
            plusEPInitPos = plusEP.numberText.gameObject.transform.localPosition;
            eventPointRewardList = null;
            epTextRoot.SetActive(false);
            rivalIconContent = null;
            isShowFinish = false;

            rivalDamage = 0;
            rivalRemainHealth = 0;
            rivalMaxHealth = 0;
            rivalState = App.Model.UserFeatureRival.State.None;
        }

        /// <summary>
        /// Every missing or inconsistent piece of data calls EndError and returns at that point,
        /// leaving the popup only partly filled.
        /// </summary>
        public override void UpdateView(System.Collections.Hashtable datas)
        {
            if (datas == null)
            {
                EndError("EventResultPouup not Have HasshTable");
                return;
            }
            base.UpdateView(datas);
            var userState = datas["UserState"] as BattleScene.Logic.BattleUserState;
            var battleWin =  datas["BattleWin"] as App.Service.ResponseBattleWin;


            if (battleWin == null)
            {
                EndError("EventResultPouup not Have battleWin");
                return;
            }
            if (battleWin.feature == null)
            {
                EndError("EventResultPouup not have battleWin.feture");
                return;
            }

            var featureResult = battleWin.feature_result;
            if (featureResult == null)
            {
                EndError("EventResultPouup not have battleWin.feture_result");
                return;
            }
            var epList = featureResult.ep_list;
            if (epList == null || epList.Count <= 0)
            {
                EndError("EventResultPouup not have battleWin.feture_result epList");
                return;
            }


            // Example: total_ep 1200 with gain_ep 300 gives startEp 900.
            ep = battleWin.feature.total_ep;
            gainEp = featureResult.gain_ep;
            startEp = ep - gainEp;
            eventPointRewardList = new List<EventPointReward>();
            // ep_list[0] is the threshold before the first reward and is used as the gauge's lower
            // bound, while ep_list[i + 1] is the threshold of rewards[i]. Two earned rewards
            // therefore need at least three ep_list entries.
            int epDataStart = 1;
            eventRewardCount = 0;
            var rewards = battleWin.feature_rewards;
            if (rewards != null)
            {
                var rewardsItem = rewards.rewards;
                if (rewardsItem != null)
                {
                    if (epList.Count < rewardsItem.Length + epDataStart)
                    {
                        EndError("EventResultPouup not get battleWin.feture_result epList CountError");
                        return;
                    }
                    for (int i = 0; i < rewardsItem.Length; i++)
                    {
                        AddEventEventPointGetRewardList(rewardsItem[i], epList[i + epDataStart]);
                    }
                    eventRewardCount = rewardsItem.Length;
                }
            }
            // Upcoming rewards are appended after the earned ones. Without any, a single entry
            // with a null reward and threshold 0 is added; IsNextReward treats it as "no further
            // reward", so the gauge is shown full.
            if (featureResult.next_rewards != null && featureResult.next_rewards.Length > 0)
            {
                for (int i = 0; i < featureResult.next_rewards.Length; i++)
                {
                    AddEventEventPointGetRewardList(featureResult.next_rewards[i].reward, featureResult.next_rewards[i].ep);
                }
            }else
            {
                AddEventEventPointGetRewardList(null, 0);
            }
           

            // First segment. Example: ep_list[0] 500, first threshold 1000 and startEp 900 give a
            // length of 500 and a start fill of 0.8.
            CalcStateEpGauge(true, epList[0]);
            plusEP.number = gainEp;

            epText.number = ep;


            // Item 0 starts in ItemMove as the current target and item 1 in ItemEntry as the next
            // visible one. Later items stay in NONE until OnGainRewardItem brings them in. The
            // last entry is flagged by the fifth argument.
            eventRewardDispCount = 0;
            for (int i = 0; i < eventPointRewardList.Count; i++)
            {
                var nextRewardItem = eventPointRewardList[i];
                var rewardItemAnimeState = UIEventResultNextRewardItem.AnimState.NONE;
                var obj = GameObject.Instantiate(nextRewardPrefab) as GameObject;
                if (obj != null)
                {
                    nextRewardItem.nextRewardItem = obj.GetComponent<UIEventResultNextRewardItem>();
                    obj.transform.SetParent(nextRewardNode.transform);
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.eulerAngles = Vector3.zero;
                    obj.transform.localScale = Vector3.one;
                }
                else
                {
                    EndError("EventResultPouup not get battleWin.feture_result epList NotItem");
                    return;
                }
                if (i == 0)
                {
                    rewardItemAnimeState = UIEventResultNextRewardItem.AnimState.ItemMove;
                }else if(i == 1)
                {
                    rewardItemAnimeState = UIEventResultNextRewardItem.AnimState.ItemEntry;
                }
                nextRewardItem.nextRewardItem.SetRewardItemData(nextRewardItem.reward, nextRewardItem.nextPoint, nextRewardIconPrefab, rewardItemAnimeState, i == eventPointRewardList.Count - 1, battleWin.feature.Feature.IsEvolution());
            }




            // When IsGc() is true and there is no current rival, the defeated rival is shown
            // instead.
            bool isEvolution = battleWin.feature.Feature.IsGc();
            var rewardRival = battleWin.feature.rival;
            if (rewardRival == null && isEvolution && battleWin.feature.defeated_rival != null)
            {
                rewardRival = battleWin.feature.defeated_rival;
            }

            if (rewardRival == null)
            {
                raivalRoot.SetActive(false);
            }
            else
            {
                raivalRoot.SetActive(true);
                var rider = App.Model.UserRider.CreateFromUnit(rewardRival.Unit, 1);
                if (rider != null)
                {
                    //アイコン
                    var AIobj = GameObject.Instantiate(rivalIconContentPrefab) as GameObject;
                    if (AIobj != null)
                    {
                        AIobj.transform.SetParent(rivalIconBase.transform);
                        AIobj.transform.localPosition = Vector3.zero;
                        AIobj.transform.localEulerAngles = Vector3.zero;
                        AIobj.transform.localScale = Vector3.one;
                        rivalIconContent = AIobj.GetComponent<UI.Parts.Common.Icon.IconContent>();
                    }
                    if (rivalIconContent != null)
                    {
                        rivalIconContent.SetIconContent(rider);

                        rivalNameText.text = rewardRival.Unit.name.Replace("#n", "\n");
                        rivalLevelText.text = rewardRival.unit_level.ToString();


                        rivalDamage = userState.RivalRoundDamage;
                        rivalRemainHealth = rewardRival.RemaingHealth;
                        rivalMaxHealth = rewardRival.health;

                        var quest = App.Data.Quest.GetQuestByFeatureId(battleWin.feature.feature_id);
                        // The countdown uses whichever ends sooner, the rival's remaining seconds
                        // or the quest's remaining time.
                        var questRemainTime = Mathf.Min(rewardRival.CalcRemainingSec(), quest.EndRemainingTime);
                        // Defeated gives Win, and the countdown is raised to at least 1, so it
                        // shows 00:00:01 rather than zero. Lose zeroes the damage so the health
                        // gauge does not drop. Anything else is Fight.
                        if (rewardRival.IsDefeat())
                        {
                            rivalState = App.Model.UserFeatureRival.State.Win;
                            if (questRemainTime <= 0)
                            {
                                questRemainTime = 1;
                            }
                        }
                        else if ((isEvolution && quest.EndRemainingTime == 0) ||(!isEvolution && (rewardRival.IsTimeLimit() || questRemainTime == 0)))
                        {
                            rivalState = App.Model.UserFeatureRival.State.Lose;
                            rivalDamage = 0;
                        }
                        else
                        {
                            rivalState = App.Model.UserFeatureRival.State.Fight;
                        }

                        if (isEvolution)
                        {
                            rivalRemainingTime.SetActive(false);
                        }else
                        {
                            // Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds, shown
                            // as 01:02:05.
                            int hour = questRemainTime / 3600;
                            int min = (questRemainTime % 3600) / 60;
                            int seconds = (questRemainTime % 3600) % 60;
                            rivalRemainingTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", hour, min, seconds);
                            rivalRemainingTime.SetActive(true);
                        }
                        

                        // Health before the battle is the remaining health plus the damage, capped
                        // by the value in userState.Constant.Rival. Example: remaining 400 and
                        // damage 250 give 650, which becomes 600 if that value is 600.
                        remainHealthBefore = rivalRemainHealth + rivalDamage;
                        if (userState.Constant.Rival.RemaingHealth < remainHealthBefore)
                        {
                            remainHealthBefore = userState.Constant.Rival.RemaingHealth;
                        }

                        rivalDamageNumText.number = rivalDamage;
                        rivalHealthNumText.number = remainHealthBefore;

                        SetRivalHealthGauge(remainHealthBefore);
                    }
                }
                else
                {
                    EndError("EventResultPopup Error makeRivalUnit");
                    return;
                }
            }

            // The full-screen tap target is re-enabled for each show, because OnClickAnyTap hides
            // it on completion.
            if (!anyTapButton.activeSelf)
            {
                anyTapButton.SetActive(true);
            }
            AddBtnEventListener(anyTapButton, OnClickAnyTap);
        }

        /// <summary>
        /// Appends in call order, and that order is what the gauge walks through threshold by
        /// threshold.
        /// </summary>
        void AddEventEventPointGetRewardList(App.Model.Reward reward,int nextPoint)
        {
            EventPointReward dataItem = new EventPointReward();
            dataItem.nextPoint = nextPoint;
            dataItem.reward = reward;
            eventPointRewardList.Add(dataItem);
        }

        /// <summary>
        /// Starts the animation chain once the popup begins to show.
        /// </summary>
        protected override void OnStartShow()
        {
            base.OnStartShow();
            SetState(AnimState.ShowGainEp);

        }

        /// <summary>
        /// Taps are ignored until this runs. OnClickOK is also handed to the smoke-test manager
        /// with a zero delay.
        /// </summary>
        protected override void OnFinishShow()
        {
            base.OnFinishShow();
            isShowFinish = true;
            SmokeTest.SmokeTestManager.GetInstance("SmokeTest").TrySimple(OnClickOK, 0f);
        }

        /// <summary>
        /// True only when an entry exists at eventRewardDispCount and its threshold is positive. It
        /// is false for a null or empty list, an index past the end, or the 0-threshold
        /// placeholder.
        /// </summary>
        bool IsNextReward()
        {
            if(eventPointRewardList == null || eventPointRewardList.Count <= 0)
            {
                return false;
            }
            if(eventRewardDispCount >= eventPointRewardList.Count)
            {
                return false;
            }
            if(eventPointRewardList[eventRewardDispCount].nextPoint <= 0)
            {
                return false;
            }
            return true;
        }

        public void SetEpGauge(float aPercent)
        {
            imgEPGaugeBody.fillAmount = aPercent;
        }

        /// <summary>
        /// Plays a sound after 0.2 s and fades in the "+EP" text. iTween calls
        /// OnShowGainExpCompleted by name when the fade finishes, so renaming that method breaks
        /// the chain.
        /// </summary>
        void OnShowGainEp()
        {
            Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySEDelayed(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.BattleResultNumber, 0.2f);
            EpTextFadeIn(plusEP.numberText, nextEPTextAnimOffset, nextEPTextAnimTime, "OnShowGainExpCompleted");
        }

        /// <summary>
        /// Raises the text by posY and makes it transparent, then fades it in and moves it back to
        /// its original y over the given time. callback is a method name that iTween invokes on
        /// this popup's GameObject when the move ends.
        /// </summary>
        void EpTextFadeIn(UnityEngine.UI.Text text,float posY, float time,string callback)
        {
            GameObject textObj = text.gameObject;
            textObj.SetActive(true);
            Vector3 pos = textObj.transform.localPosition;
            
            textObj.transform.localPosition = new Vector3(pos.x, pos.y + posY, pos.z);
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
            iTween.FadeTo(textObj, iTween.Hash("alpha", 1f, "time", time, "easetype", iTween.EaseType.easeInQuint));
            iTween.MoveTo(textObj, iTween.Hash("y", pos.y, "time", time, "easetype", iTween.EaseType.easeInQuad, "isAnchors", true, "oncomplete", callback, "oncompletetarget", gameObject));
        }
        void OnShowGainExpCompleted()
        {
            // With no EP gained, the gauge animation is skipped and playback goes straight to the
            // finished gauge.
            if (gainEp == 0)
            {
                SetEPCompleted();
            }else
            {
                SetState(AnimState.UpdateEp);
            }
            
        }

        /// <summary>
        /// The first segment was already computed in UpdateView from ep_list[0]; later segments are
        /// computed here. Duration scales with the filled span, for example 1.0 s × (1 − 0.8) = 0.2
        /// s, which StartEPGaugeAnime raises to the 0.25 s minimum.
        /// </summary>
        void OnUpdateEp()
        {

            if (eventRewardDispCount != 0)
            {
                CalcStateEpGauge();
            }

            StartEPGaugeAnime(gaugeAnimTime * (endEpGaugeRate - startEpGaugeRate));
        }


        /// <summary>
        /// With bInit, the segment's lower bound is prevPoint but the fill starts at startEp.
        /// Otherwise it starts empty at the previous entry's threshold. Example: prevPoint 500,
        /// threshold 1000, startEp 900 and ep 1200 fill from 0.8 to 1. The next segment, with
        /// threshold 1500, fills from 0 to (1200 − 1000) / 500 = 0.4.
        /// </summary>
        void CalcStateEpGauge(bool bInit = false,int prevPoint = 0)
        {
            int nextEpGaugeStart = 0;
            if (!IsNextReward() || eventPointRewardList[eventRewardDispCount].nextPoint == 0)
            {
                // With no positive threshold ahead, the gauge is shown full, the remaining EP is
                // 0, and epGaugeStart and epGaugeEnd keep their old values.
                epGaugeLength = 0;
                startEpGaugeRate = 1;
                endEpGaugeRate = 1;
                remainEpText.number = 0;
            }
            else
            {
                int nextmaxEP = eventPointRewardList[eventRewardDispCount].nextPoint;
                if (bInit)
                {
                    epGaugeStart = startEp;
                    epGaugeLength = nextmaxEP - prevPoint;
                    startEpGaugeRate = (startEp - prevPoint) /(float)epGaugeLength;
                    nextEpGaugeStart = prevPoint;
                }
                else
                {
                    epGaugeStart = eventPointRewardList[eventRewardDispCount - 1].nextPoint;
                    epGaugeLength = nextmaxEP - epGaugeStart;
                    startEpGaugeRate = 0;
                    nextEpGaugeStart = epGaugeStart;
                }
                // The text initially shows the EP left from the animation's start, for example
                // 1000 − 900 = 100.
                remainEpText.number = nextmaxEP - epGaugeStart;

                if (ep >= nextmaxEP)
                {
                    epGaugeEnd = nextmaxEP;
                    endEpGaugeRate = 1;
                }
                else
                {
                    epGaugeEnd = ep;
                    endEpGaugeRate = (epGaugeEnd - nextEpGaugeStart) / (float)epGaugeLength;
                }
            }

            

            // The gauge jumps to the segment's start fill before any animation runs.
            epGauge = startEpGaugeRate;
            SetEpGauge(epGauge);
            remainEpGauge = endEpGaugeRate;
        }

        /// <summary>
        /// Runs two tweens in parallel on the gauge object: one over EP values drives the
        /// remaining-EP text, and one over the fill fraction drives the gauge and reports
        /// completion. Because both sit on the same object, a single ForceCompleteAnim stops them
        /// together.
        /// </summary>
        void StartEPGaugeAnime(float time)
        {
            if (time < gaugeAnimTimeMin)
            {
                time = gaugeAnimTimeMin;
            }
            Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySE(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.EventResultGauge);
            iTween.ValueTo(imgEPGaugeBody.gameObject, iTween.Hash("from", epGaugeStart, "to", epGaugeEnd, "time", time, "onupdate", "OnUpdateNextEpAnime", "onupdatetarget", gameObject));

            iTween.ValueTo(imgEPGaugeBody.gameObject, iTween.Hash("from", epGauge, "to", endEpGaugeRate, "time", time, "onupdate", "OnUpdateEpGaugeAnime", "onupdatetarget", gameObject,
                "oncomplete", "OnCompleteEpGaugeAnime", "oncompletetarget",gameObject));
        }

        void OnUpdateEpGaugeAnime(float value)
        {
            epGauge = value;
            SetEpGauge(value);
        }
        void OnUpdateNextEpAnime(float value)
        {
            // Remaining equals the threshold minus the rounded-up current EP. Example: 950.3
            // against 1000 shows 49.
            remainEpText.number = eventPointRewardList[eventRewardDispCount].nextPoint - Mathf.CeilToInt(value);
        }
        /// <summary>
        /// Once the index reaches the earned count, this segment did not reach a new reward and the
        /// gauge phase ends. Otherwise the reached item is collected.
        /// </summary>
        void OnCompleteEpGaugeAnime()
        {
            int maxValue = eventPointRewardList[eventRewardDispCount].nextPoint;
            if (maxValue > 0)
            {
                remainEpText.number = maxValue - epGaugeEnd;
            }else
            {
                remainEpText.number = 0;
            }

            if (eventRewardDispCount >= eventRewardCount)
            {
                SetEPCompleted();
            }else
            {
                SetState(AnimState.GainRewardItem);
            }
           
        }

        /// <summary>
        /// Up to three items animate together: the one two ahead enters, the next moves into the
        /// current slot, and the current one plays its get animation. The continuation is handed
        /// only to the first of these that exists in that order and is run directly if none exist.
        /// It advances the index and either fills the next segment or ends.
        /// </summary>
        void OnGainRewardItem()
        {
            System.Action callBack = () =>
            {
                eventRewardDispCount++;
                if (IsNextReward())
                {
                    SetState(AnimState.UpdateEp);
                }
                else
                {
                    SetEPCompleted();
                }
            };
            if (eventRewardDispCount + nextRewardsMax < eventPointRewardList.Count)
            {
                eventPointRewardList[eventRewardDispCount + nextRewardsMax].nextRewardItem.ChangeAnimState(UIEventResultNextRewardItem.AnimState.ItemEntry, callBack);
                callBack = null;
            }
            if (eventRewardDispCount + 1 < eventPointRewardList.Count)
            {
                eventPointRewardList[eventRewardDispCount + 1].nextRewardItem.ChangeAnimState(UIEventResultNextRewardItem.AnimState.ItemMove, callBack);
                callBack = null;
            }
            if (eventRewardDispCount < eventPointRewardList.Count)
            {
                eventPointRewardList[eventRewardDispCount].nextRewardItem.ChangeAnimState(UIEventResultNextRewardItem.AnimState.ItemGet, callBack);
                callBack = null;
            }
            if(callBack != null)
            {
                callBack();
            }
        }

        /// <summary>
        /// If playback was skipped before all earned rewards were shown, the index jumps to the
        /// earned count and the final segment is recomputed. The gauge is then snapped to its end,
        /// the items are laid out, and playback moves to the rival step.
        /// </summary>
        void SetEPCompleted()
        {
            if(eventRewardDispCount != eventRewardCount)
            {
                eventRewardDispCount = eventRewardCount;
                CalcStateEpGauge();
            }
            epGauge = endEpGaugeRate;
            SetEpGauge(epGauge);
            ResetNextRewardDisp();
            epTextRoot.SetActive(true);
            SetState(AnimState.UpdateRivalStatus);
        }

        /// <summary>
        /// Places the items without animation: the current one in ItemMove, the next in ItemEntry,
        /// and the rest in NONE. This matches the layout UpdateView creates, shifted to the current
        /// index.
        /// </summary>
        void ResetNextRewardDisp()
        {
            for (int i = 0; i < eventPointRewardList.Count; i++)
            {
                var item = eventPointRewardList[i].nextRewardItem;
                if (i == eventRewardDispCount)
                {
                    item.SetState(UIEventResultNextRewardItem.AnimState.ItemMove);
                }
                else if (i == eventRewardDispCount + 1)
                {
                    item.SetState(UIEventResultNextRewardItem.AnimState.ItemEntry);
                }
                else
                {
                    item.SetState(UIEventResultNextRewardItem.AnimState.NONE);
                }
            }
        }

        void OnShowRivalStatus()
        {
            // raivalRoot is active only when a rival was found. The health tween feeds
            // SetRivalHealthGauge from before-health down to the remaining health, and its
            // completion message continues the chain.
            if (raivalRoot.activeSelf)
            {
                remainRoot.SetActive(true);
                Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySEDelayed(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.EventResultRivalGauge, 0.1f);
                iTween.ValueTo(imgRivalHealthGaugeBody.gameObject, iTween.Hash("from", remainHealthBefore, "to", rivalRemainHealth, "time", rivalHealthGaugeAnimeTime,
                    "onupdate", "SetRivalHealthGauge", "onupdatetarget", gameObject, "oncomplete", "OnRivalHealthGaugeAnimeComplete", "oncompletetarget", gameObject));
            }else
            {
                SetState(AnimState.EventResulCompleted);
            }
        }

        /// <summary>
        /// Sets the number and the fill. Example: 300 of 1200 gives a fill of 0.25.
        /// </summary>
        void SetRivalHealthGauge(int value)
        {
            rivalHealthNumText.number = value;
            imgRivalHealthGaugeBody.fillAmount = (value / (float)rivalMaxHealth);
        }

        void OnRivalHealthGaugeAnimeComplete()
        {
            SetRivalHealthGauge(rivalRemainHealth);
            SetState(AnimState.UpdateRivalStatusResult);
            
        }


        /// <summary>
        /// Chooses the result badge by rival state. None completes without showing a badge.
        /// </summary>
        void OnUpdateRivalStatusResult()
        {
            switch (rivalState)
            {
                case App.Model.UserFeatureRival.State.Win:
                    StartRivalStatusAnimation(rivalResultDefeated);
                    break;
                case App.Model.UserFeatureRival.State.Lose:
                    StartRivalStatusAnimation(rivalResultTimeOut);
                    break;
                case App.Model.UserFeatureRival.State.Fight:
                    StartRivalStatusAnimation(rivalResultEncount);
                    break;
                case App.Model.UserFeatureRival.State.None:
                default:
                    SetState(AnimState.EventResulCompleted);
                    break;
            }
        }

        /// <summary>
        /// ScaleFrom starts the badge at rivalStatusAnimeScale and bounces it back to its current
        /// scale.
        /// </summary>
        void StartRivalStatusAnimation(GameObject obj)
        {
            obj.SetActive(true);
            Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySEDelayed(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.EventResultRivalStatus, 0.2f);
            iTween.ScaleFrom(obj, iTween.Hash("x", rivalStatusAnimeScale, "y", rivalStatusAnimeScale, "z", rivalStatusAnimeScale, "time", rivalStatusAnimeTIme, "easetype",
                iTween.EaseType.easeOutBounce, "oncomplete", "OnRivalStatusAnimationCompleted", "oncompletetarget", gameObject));
        }

        void OnRivalStatusAnimationCompleted()
        {
            SetState(AnimState.EventResulCompleted);
        }

        /// <summary>
        /// Entering completion needs no action; the stored state alone lets OnClickOK confirm.
        /// </summary>
        void OnEventResultCompleted()
        {
            
        }

        /// <summary>
        /// With bAll, every step is snapped to its end and the state jumps to completed. Otherwise
        /// only the current step is finished and playback advances one state, whose callback starts
        /// the next step's animation.
        /// </summary>
        void ForceCompleteAnimation(bool bAll = false)
        {
            if (bAll)
            {
                ForceCompleteShowGainEp(plusEP.numberText.gameObject);
                ForceCompleteUpdateEp();
                SetEPCompleted();
                ForceCompleteRivalStatus();
                ForceCompleteRivalStatusResult();
                
                SetState(AnimState.EventResulCompleted);
            }
            else
            {
                switch (state)
                {
                    case AnimState.None:
                        SetState(AnimState.ShowGainEp);
                        break;
                    case AnimState.ShowGainEp:
                        ForceCompleteShowGainEp(plusEP.numberText.gameObject);
                        SetState(AnimState.UpdateEp);
                        break;
                    case AnimState.UpdateEp:
                        ForceCompleteUpdateEp();

                        if (eventRewardDispCount >= eventRewardCount)
                        {
                            SetEPCompleted();
                        }else
                        {
                            SetState(AnimState.GainRewardItem);
                        }
                   

                        break;
                    case AnimState.GainRewardItem:
                        // Advances the index as the item-animation continuation would, then snaps
                        // the item layout in place of the interrupted animation.
                        eventRewardDispCount++;
                        ForceCompleteGainRewardItem();
                        if (IsNextReward())
                        {
                            SetState(AnimState.UpdateEp);
                        }
                        else
                        {
                            SetEPCompleted();
                        }
                        break;
                    case AnimState.UpdateRivalStatus:
                        ForceCompleteRivalStatus();
                        SetState(AnimState.UpdateRivalStatusResult);
                        break;
                    case AnimState.UpdateRivalStatusResult:
                        ForceCompleteRivalStatusResult();
                        SetState(AnimState.EventResulCompleted);
                        break;
                }
            }
        }

        /// <summary>
        /// The true argument makes iTween stop tweens on the object's children as well as on the
        /// object itself.
        /// </summary>
        void ForceCompleteAnim(GameObject obj)
        {
            iTween.Stop(obj, true);
        }

        /// <summary>
        /// Restores the "+EP" text to its captured position and full opacity.
        /// </summary>
        void ForceCompleteShowGainEp(GameObject obj)
        {
            ForceCompleteAnim(obj);
            plusEP.numberText.gameObject.transform.localPosition = plusEPInitPos;
            plusEP.numberText.color = new Color(plusEP.numberText.color.r, plusEP.numberText.color.g, plusEP.numberText.color.b, 1);
        }

        /// <summary>
        /// Snaps the gauge to the end fill and sets the remaining EP to the threshold minus
        /// epGaugeEnd, with 0 as the floor.
        /// </summary>
        void ForceCompleteUpdateEp()
        {
            ForceCompleteAnim(imgEPGaugeBody.gameObject);

            int maxValue = eventPointRewardList[eventRewardDispCount].nextPoint;
            epGauge = endEpGaugeRate;
            SetEpGauge(epGauge);
            if (maxValue > epGaugeEnd)
            {
                remainEpText.number = maxValue - epGaugeEnd;
            }
            else
            {
                remainEpText.number = 0;
            }
        }

        void ForceCompleteGainRewardItem()
        {
            ResetNextRewardDisp();
        }

        void ForceCompleteRivalStatus()
        {
            ForceCompleteAnim(imgRivalHealthGaugeBody.gameObject);
            SetRivalHealthGauge(rivalRemainHealth);
        }

        /// <summary>
        /// Restores scale 1, because an interrupted ScaleFrom would leave the badge enlarged. In
        /// the None state no badge is touched.
        /// </summary>
        void ForceCompleteRivalStatusResult()
        {
            GameObject StatusObj = null;

            switch (rivalState)
            {
                case App.Model.UserFeatureRival.State.Win:
                    StatusObj = rivalResultDefeated;
                    break;
                case App.Model.UserFeatureRival.State.Lose:
                    StatusObj = rivalResultTimeOut;
                    break;
                case App.Model.UserFeatureRival.State.Fight:
                    StatusObj = rivalResultEncount;
                    break;
            }

            if(StatusObj != null)
            {
                ForceCompleteAnim(StatusObj);
                StatusObj.transform.localScale = Vector3.one;
                StatusObj.SetActive(true);
            }
        }
        /// <summary>
        /// Ignored until the show has finished. Before completion it skips everything; after
        /// completion it confirms.
        /// </summary>
        public void OnClickOK()
        {
            if(!isShowFinish)
            {
                return;
            }
            Singleton<BattleScene.Logic.BattleResourceManager>.Instance.PlaySE(BattleScene.Logic.BattleResourceManager.SystemAndBattleCommonSEId.Yes);
            if (state >= AnimState.EventResulCompleted)
            {
                if(onClickConfirmCallback != null)
                {
                    onClickConfirmCallback();
                }

  
            }
            else
            {
                ForceCompleteAnimation(true);
            }
        }
        /// <summary>
        /// Skips one step per tap and hides the tap target once completed, so later input comes
        /// through OK.
        /// </summary>
        public void OnClickAnyTap()
        {
            if (!isShowFinish)
            {
                return;
            }
            ForceCompleteAnimation();
            if (state >= AnimState.EventResulCompleted)
            {
                anyTapButton.SetActive(false);
            }
        }


        /// <summary>
        /// Logs the error and invokes the confirm callback so the caller can close the popup.
        /// Subscribers must be attached before UpdateView for this to reach them.
        /// </summary>
        void EndError(string msg)
        {
            Debug.LogError(msg);
            if (onClickConfirmCallback != null)
            {
                onClickConfirmCallback();
            }
        }
    }
}
