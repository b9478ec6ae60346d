/*
 * Runs the in-battle tutorial while the user is still flagged as in tutorial and the battle is on
 * the tutorial stage. It plays a navigation script when each round is set up and when battle
 * events fire, and it stops game time while a script plays. The scripts call extra commands
 * registered here, which add event triggers, lock or force-unlock UI systems, focus or point at
 * screen targets, and summon or boost riders. Battle events are matched against the stored
 * triggers, and each match is consumed and run through InjectTutorial, which queues it if another
 * script is still playing. The class also wraps the battle camera target, so an enemy focus can
 * pin the camera's X position while all other calls pass through to the wrapped target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Core;
using UnityEngine;
using UI.Module.Tutorial;
using BattleScene.UI;

namespace BattleScene.Logic
{
    /// <summary>
    /// A singleton that also acts as a camera target, so InjectTutorialCamera can put itself
    /// between the battle camera and the real target.
    /// </summary>
    public class BattleTutorialManager : Singleton<BattleTutorialManager>, BattleScene.UI.BattleCamera.IBattleCameraTarget
    {
        /// <summary>
        /// Holds the arguments of an InjectTutorial call that arrived while another navigation was
        /// playing, so PendingUpdate can replay the call unchanged later.
        /// </summary>
        class PendingQueueData
        {
            public readonly TutorialManager.NavigationId id;
            public readonly Action<TutorialManager.NavigationId> tutorialAction;
            public readonly Action<TutorialManager.NavigationId> normalAction;
            public readonly Action<TutorialManager.NavigationId> finalAction;
            public PendingQueueData(TutorialManager.NavigationId id, Action<TutorialManager.NavigationId> tutorialAction, Action<TutorialManager.NavigationId> normalAction, Action<TutorialManager.NavigationId> finalAction)
            {
                this.id = id;
                this.tutorialAction = tutorialAction;
                this.normalAction = normalAction;
                this.finalAction = finalAction;
            }
        }
        /// <summary>
        /// A listener added by CmdTriggerSet. What targetValue means depends on the type: an enemy
        /// ID for the enemy triggers and an HP percentage threshold for LessHpRate. Battle-state
        /// triggers ignore it, because their filter checks only the type.
        /// </summary>
        class TutorialTrigger
        {
            public readonly long targetValue;
            public readonly TriggerType triggerType;
            public readonly int tutorialId;

            public TutorialTrigger(long id, TriggerType type,int tutorilId)
            {
				Debug.Log("Trigger Info : " + id.ToString() + ", " + type.ToString() + " , "+ tutorilId.ToString());
                this.targetValue = id;
                this.triggerType = type;
                this.tutorialId = tutorilId;
            }
        }
        /// <summary>
        /// Commands pass these values as integers, and each command checks the integer against MAX
        /// before casting it.
        /// </summary>
        enum FocusTargetType
        {
            SummonButton,
            SummonableRider,
            SpecialRider,
            EnemyUnit,
            CardHolder,
            LessHpRider,
            MAX
        }
        /// <summary>
        /// Param1 of the trigger command is cast straight to this enum, so the integer order of the
        /// members is part of the script format.
        /// </summary>
        enum TriggerType
        {
            EnemySpawn,
            EnemyDefeat,
            EnemyInBattle,
            RoundStart,
            RoundClear,
            CharacterSummonable,
            Fever,
            BattleClear,
            LessHpRate
        }

        const int TutorialStageId = 10001; //   ステージID. 
        const int TutorialAreaId = 100; //   エリアID. 
        /// <summary>
        /// Gap between the navigation IDs of consecutive rounds, as used in SetupTutorialCoroutine.
        /// </summary>
        const int TutorialRoundOffset = 10; //   ラウンド格納値. 
        const float BattleModelCenterY = 0.6f; //   キャラクターの中心座標. 
        /// <summary>
        /// Navigation IDs that have finished playing. Round setup and injected navigations both
        /// append here, and IsDone checks this list so each ID plays at most once while the manager
        /// lives.
        /// </summary>
        List<TutorialManager.NavigationId> doneList;
        /// <summary>
        /// Pending event listeners. DoTriggerTutorial removes entries as they fire, so each trigger
        /// is one-shot.
        /// </summary>
        List<TutorialTrigger> triggerList;
        /// <summary>
        /// Navigations requested while isExecuting was set. PendingUpdate drains the queue one
        /// frame at a time.
        /// </summary>
        Queue<PendingQueueData> pendingQueue;
        /// <summary>
        /// UI systems that navigation scripts have locked with CmdSystemLock. IsUIDisabled reports
        /// these as disabled.
        /// </summary>
        List<BattleUIManager.UISystemType> systemLock;
        /// <summary>
        /// UI systems that are added briefly around a single footer call so that call goes through
        /// even if the system is locked. This list wins over systemLock.
        /// </summary>
        List<BattleUIManager.UISystemType> systemForceUnlock;
        bool isExecuting; //   チュートリアル実行中フラグ. 
        bool isRunningPendingQueue; //   保留チュートリアル実行中フラグ. 
        bool isSetupSpecialSkill; //   スキルボタンセットアップフラグ. 
        bool isSetupCommands; //   コマンドセットアップフラグ. 
        /// <summary>
        /// The camera target that InjectTutorialCamera replaced. The camera interface methods fall
        /// back to it when no enemy pin is active.
        /// </summary>
        BattleCamera.IBattleCameraTarget originalTarget;
        float targetPosX; //   カメラ位置のX軸座標. 
        /// <summary>
        /// Focus offset that CalcFocusOffset computes from the enemy's depth. GetTargetPosX
        /// subtracts its X from targetPosX.
        /// </summary>
        Vector3 cameraToViewOffset;
        /// <summary>
        /// Set by GetTargetPos for an enemy target. It is cleared after each focus or pointer
        /// command and again when an injected navigation ends.
        /// </summary>
        bool isSetTargetPosX; //   常時の位置取りをしない状態かどうか. 

        public BattleTutorialManager()
        {
            this.triggerList = new List<TutorialTrigger>();
            this.doneList = new List<TutorialManager.NavigationId>();
            this.pendingQueue = new Queue<PendingQueueData>();
            this.systemLock = new List<BattleUIManager.UISystemType>();
            this.systemForceUnlock = new List<BattleUIManager.UISystemType>();
        }

        /// <summary>
        /// Registers IsUIDisabled with the battle UI so the lock lists can override its disabled
        /// state. Release removes the same delegate.
        /// </summary>
        public void Initialize()
        {
            BattleUIManager.Instance.IsOnUIDisalbed.Add(this.IsUIDisabled);
        }

        public void Release()
        {
            // Stopping coroutines here also stops any PendingUpdate loop and any navigation
            // completion callbacks that are still waiting.
            StopAllCoroutines();
            BattleUIManager.Instance.IsOnUIDisalbed.Remove(this.IsUIDisabled);
        }

        //   コマンド挿入. 
        void SetupCommands()
        {
            // The guard keeps each command method from being registered more than once. OnDestroy
            // resets the flag after clearing the registrations.
            if(!isSetupCommands)
            {
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdTriggerSet);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdFocusTo);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdPointerAppearTo);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdPointerSwipeTo);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdSystemLock);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdSummon);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdSetupSpecialSkill);
                TutorialManager.Instance.AddNavigationExtraCommandMethod(this.CmdRecoverRider);
				isSetupCommands = true;
            }
        }
		void OnDestroy(){
            if(isSetupCommands)
            {
			    TutorialManager.Instance.ClearNavigationExtraCommandMethod();
				isSetupCommands = false;
            }
			triggerList = null;
			pendingQueue.Clear();
			pendingQueue = null;
			originalTarget = null;
		}
        //   チュートリアル判定. 
        public static bool IsInTutorial()
        {
            //   フラグ確認. 
            if (!UserData.OwnUser.IsInTutorial())
            {
                return false;
            }
            //   ステージ確認. 
            if (Singleton<BattleUserState>.Instance.Constant.Stage.id != TutorialStageId)
            {
                return false;
            }
            //   全てクリア. 
            return true;
        }
        //   実行済みかどうか. 
        public bool IsDone(TutorialManager.NavigationId navId)
        {
            return doneList.Find((id) => { return (id == navId); }) == navId;
        }

        //   UI配列処理判定. 
        public bool IsUIDisabled(BattleUIManager.UISystemType type,bool bDisabled)
        {
            // Outside the tutorial the UI's own value is returned untouched, so the lock lists
            // have no effect there.
            if (!IsInTutorial())
            {
                return bDisabled;
            }
            // The force-unlock list is checked first, so a system found in both lists is reported
            // as enabled.
            if(systemForceUnlock.Contains(type))
            {
                //   強制的に処理可能に. 
                return false;
            }
            else if (systemLock.Contains(type))
            {
                //   ロックしていたら強制的に処理不可能に. 
                return true;
            }
            return bDisabled;
        }
		//   チュートリアル設定. 
		public IEnumerator SetupTutorialCoroutine(int roundNum){
            // Round 0 and non-tutorial battles play nothing.
            if (roundNum == 0 || !IsInTutorial())
            {
                yield break;
            }
            // Each round maps to its own navigation ID: round 1 gives 100000, and round 3 gives
            // 100000 + 10 * 2 = 100020.
            int id = 100000 + (TutorialRoundOffset* (roundNum - 1));
            var navId = (TutorialManager.NavigationId)id;
            if (!IsDone(navId))
            {
                SetupCommands();
                // Game time is not stopped on this path. The ID is added to doneList only after
                // the navigation has finished playing.
                yield return TutorialManager.Instance.PlayNavigation(navId);
				doneList.Add(navId);
                yield break;
            }
        }
        /// <summary>
        /// The callback runs straight away when there is nothing to play. Otherwise it runs after
        /// the coroutine ends, including the case where that round's navigation is already done.
        /// </summary>
        public void SetupTutorial(int roundNum, Action callback)
        {
            if (roundNum==0||!IsInTutorial())
            {
                callback();
                return;
            }
            StartCoroutine(
                App.Core.Coroutine.WaitAndCallback(
                SetupTutorialCoroutine(roundNum),
                (enumerator)=> {
                    callback();
                })
                );
        }
        /// <summary>
        /// Returns true if the navigation was started or queued. Returns false if the normal path
        /// ran instead. On the normal path normalAction and then finalAction run synchronously. On
        /// the tutorial path tutorialAction and then finalAction run after the navigation, and
        /// normalAction is never called.
        /// </summary>
        bool InjectTutorial(TutorialManager.NavigationId id, Action<TutorialManager.NavigationId> tutorialAction,Action<TutorialManager.NavigationId> normalAction, Action<TutorialManager.NavigationId> finalAction )
        {
            //   チュートリアル前提かどうか. 
            if (!IsInTutorial() || IsDone(id))
            {
                if (normalAction != null)
                {
                    normalAction(id);
                }
                if (finalAction != null)
                {
                    finalAction(id);
                }
                return false;
            }
            //   保留する. 
            if (isExecuting)
            {
                // Queued requests go back through InjectTutorial later, so the tutorial and done
                // checks are made again at that point.
                pendingQueue.Enqueue(new PendingQueueData(id, tutorialAction,normalAction,finalAction));
                // The flag keeps a single PendingUpdate coroutine running however many requests
                // are queued.
                if (!isRunningPendingQueue)
                {
                    isRunningPendingQueue = true;
                    StartCoroutine(PendingUpdate());
                }
                return true;
            }
            //   再入の禁止. 
            isExecuting = true;
            //   コマンドを確実に挿入する. 
            SetupCommands();
            //   時間を止める. 
            var prevSpeed = Singleton<BattleGameTimeController>.Instance.SpeedType;
            // The previous speed is captured above so the completion callback can put it back.
            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Stop;
            StartCoroutine(
                App.Core.Coroutine.WaitAndCallback(
                TutorialManager.Instance.PlayNavigation(id),
                (enumerator) =>
                {
                    // The ID is recorded before the callbacks run, so any nested request for the
                    // same ID takes the normal path.
                    doneList.Add(id);
                    // Clearing the pin hands the camera back to originalTarget.
                    isSetTargetPosX = false;
                    //   スキル追加は、そのまま表示入り. 
                    if(isSetupSpecialSkill)
                    {
                        // When the navigation ran CmdSetupSpecialSkill, the skill is fired here
                        // with SPECIAL_SKILL briefly force-unlocked, and the else branch that
                        // restores the speed is skipped.
                        systemForceUnlock.Add(BattleUIManager.UISystemType.SPECIAL_SKILL);
                        isSetupSpecialSkill = false;
                        BattleUIManager.Instance.FooterModule.DoSpecialSlill();
                        systemForceUnlock.Remove(BattleUIManager.UISystemType.SPECIAL_SKILL);
                    }
                    else
                    {
                        Singleton<BattleGameTimeController>.Instance.SpeedType=prevSpeed;
                    }
                    //  チュートリアル終了直後に行う処理
                    if (tutorialAction!=null)
                    {
                        // tutorialAction and finalAction run while isExecuting is still true, so
                        // any InjectTutorial call they make is queued rather than started.
                        tutorialAction(id);
                    }
                    //   通常読み込みの最後尾. 
                    if (finalAction != null)
                    {
                        finalAction(id);
                    }
                    //  チュートリアルの再入を可にする
                    isExecuting = false;
                })
                );
            //   チュートリアルを行った. 
            return true;
        }
        /// <summary>
        /// Checks once per frame. While a navigation is playing it only waits. Otherwise it
        /// dequeues one request and runs it, and InjectTutorial sets isExecuting again, so the next
        /// request waits its turn. A request that takes the normal path leaves isExecuting false,
        /// so the next request can start on the following frame.
        /// </summary>
        IEnumerator PendingUpdate()
        {
            while (pendingQueue.Count > 0)
            {
                if (!isExecuting)
                {
                    var data=pendingQueue.Dequeue();
                    Debug.Log("Start pending queue " + data.id.ToString());
                    InjectTutorial(data.id, data.tutorialAction,data.normalAction, data.finalAction);
                }
                yield return 0;
            }
            // Cleared once the queue is empty, so the next queued request starts a new loop.
            isRunningPendingQueue = false;
        }
        /// <summary>
        /// Outside the tutorial this finishes without marking the step.
        /// </summary>
        public IEnumerator TutorialStep(TutorialManager.Step step)
        {
            if (IsInTutorial())
            {
                yield return TutorialManager.Instance.DoneStep(step);
            }
        }
        /// <summary>
        /// A missing parameter defaults to "0". If the text can't be parsed, TryParse leaves value
        /// at 0, the error is logged, and 0 is returned.
        /// </summary>
        long GetLongValue(TutorialCommand command,int index)
        {
            var value = 0L;
            var str = command.GetString(index, "0");
            if (!Int64.TryParse(str, out value))
            {
                Debug.LogError("detects illigal arguments." + command.Command + " : " + str);
            }
            return value;
        }
        //   CmdTriggerSet 通知IDで処理を起動するのリスナーを設定. 
        IEnumerator CmdTriggerSet(TutorialCommand command)
        {
            //   param1 通知種別
            //   param2 通知ID. 
            //   param3 起動チュートリアルID. 
            int index = 1;
            // Parameters are read from index 1 up, in the order listed above.
            var type = command.GetIntValue(index++);
            var id = GetLongValue(command,index++);
            var triggerId = command.GetIntValue(index++);
			var newTrigger = new TutorialTrigger(id, (TriggerType)type,triggerId);
			// Duplicates are kept. DoTriggerTutorial removes every matching trigger together but
			// plays only the first one.
			triggerList.Add(newTrigger);
            yield break;
        }
        //   CmdSystemLock　指定システムのロック状態を変更. 
        IEnumerator CmdSystemLock(TutorialCommand command)
        {
            //   param1 システム種別. 
            //   param2 ロック状態.（0で解除、それ以外でロック）
            int index = 1;
            var type = command.GetIntValue(index++);
            var state = command.GetIntValue(index++);
            var systemType = (BattleUIManager.UISystemType)type;
            // Any positive state locks the system. Zero or a negative value unlocks it. The
            // Contains checks keep at most one entry per type.
            if (state > 0)
            {
                if (!systemLock.Contains(systemType))
                {
                    systemLock.Add(systemType);
                }
            }
            else
            {
                if (systemLock.Contains(systemType))
                {
                    systemLock.Remove(systemType);
                }
            }
            yield break;
        }
        /// <summary>
        /// Produces a screen position for the target. Footer targets return UI positions directly
        /// and consume no parameters. EnemyUnit reads an enemy ID at index and advances index. It
        /// also pins the camera X to that enemy, resets the camera and recomputes the focus offset.
        /// Returns false, after logging, when the target can't be found.
        /// </summary>
        bool GetTargetPos(FocusTargetType targetType, TutorialCommand command, out Vector3 pos,ref int index)
        {
            pos = Vector3.zero;
            switch (targetType)
            {
                case FocusTargetType.SummonButton:
                    {
                        pos=BattleUIManager.Instance.FooterModule.GetSummonButtonPos();
                        return true;
                    }
                case FocusTargetType.SummonableRider:
                    {
                        if (!BattleUIManager.Instance.FooterModule.GetSortiePossibleRiderPos(out pos))
                        {
                            Debug.LogError("summonable rider is not found." + command.Command + " ");
                            return false;
                        }
                        return true;
                    }
                case FocusTargetType.SpecialRider:
                    {
                        if (!BattleUIManager.Instance.FooterModule.GetSpecialSkillAvailableRiderPos(out pos))
                        {
                            Debug.LogError("skill available rider is not found." + command.Command + " ");
                            return false;
                        }
                        return true;
                    }
                case FocusTargetType.LessHpRider:
                    {
                        if (!BattleUIManager.Instance.FooterModule.GetLeastHpRiderPos(out pos))
                        {
                            Debug.LogError("damaged rider is not found." + command.Command + " ");
                            return false;
                        }
                        return true;
                    }
                case FocusTargetType.EnemyUnit:
                    {
                        var id = GetLongValue(command, index++);
                        // When several enemies share the ID, the first one in the list is used.
                        var findList = Singleton<BattleObjectList>.Instance.Find<EnemyCharacter>((enemy) => { return enemy.GetEnemyID() == id; });
                        if (findList == null||findList.Count==0)
                        {
                            Debug.LogError("target enemy " + id + " is not found." + command.Command + " ");
                            return false;
                        }
                        var roundPos = findList[0].GetPos();
                        var offset = BattleModel.CharOffset;
                        isSetTargetPosX = true;
                        // The pinned X is the enemy's round X plus the model offset. The camera
                        // then reads it through GetTargetPosX.
                        targetPosX = roundPos.x + offset.x;
                        BattleUIManager.Instance.BattleCamera.Reset(true);
                        // The round position's y is used as the world z, which gives the enemy's
                        // depth.
                        cameraToViewOffset=BattleCamera.CalcFocusOffset(BattleCamera.MainCamera, new Vector3(0 , 0, roundPos.y + offset.z));
                        // Projects the enemy's centre (round x, fixed centre height, round y as
                        // depth, each plus the model offset) to screen space so the UI can draw
                        // over it.
                        pos = BattleCamera.MainCamera.WorldToScreenPoint(new Vector3(roundPos.x + offset.x, BattleModelCenterY + offset.y, roundPos.y + offset.z));
                        return true;
                    }
                case FocusTargetType.CardHolder:
                    {
                        pos = BattleUIManager.Instance.FooterModule.GetCardHolderPos();
                        return true;
                    }
                default:
                    {
                        Debug.LogError("detects illigal argument[2]." + command.Command + " ");
                        break;
                    }
            }
            return false;
        }
        /// <summary>
        /// Resets the camera again and waits one frame, so a position computed afterwards matches
        /// where the camera actually ended up.
        /// </summary>
        IEnumerator WaitForCameraAim(FocusTargetType targetType,TutorialCommand command,int prevIndex)
        {
            //  強制的にカメラがその座標に到達するまで待つ. (チュートリアルで扱う警察としては、敵が縦に並んでいる場合には、画角が狭くなり若干ずれるため. )
            BattleUIManager.Instance.BattleCamera.Reset(true);
            yield return null;
        }
        //   CmdFocusTo 注視させる座標を設定. 
        IEnumerator CmdFocusTo(TutorialCommand command)
        {
            //   param1 フォーカスする対象種別
            //   param2 フォーカスの幅
            //   param3 フォーカスの高さ
            int index = 1;
            var target = command.GetIntValue(index++);
            // Values at or above MAX are logged and the command ends without focusing.
            if (target >= (int)FocusTargetType.MAX)
            {
                Debug.LogError("detects illigal argument[2]." + command.Command + " " + target);
                yield break;
            }
            FocusTargetType targetType = (FocusTargetType)target;
            // Saved so the second GetTargetPos call re-reads the same enemy ID without moving
            // index past the width and height.
            var prevIndex = index;
            Vector3 pos;
            if (!GetTargetPos(targetType, command, out pos, ref index))
            {
                yield break;
            }
            //  カメラの位置が指定位置は、カメラの制約上補正が掛かる場合の処理. 
            if (isSetTargetPosX)
            {
                // Once the camera has settled on the pinned X, the enemy's screen position is
                // projected again, because the first projection was made before the camera moved.
                yield return WaitForCameraAim(targetType, command, prevIndex);
                if (!GetTargetPos(targetType, command, out pos, ref prevIndex))
                {
                    yield break;
                }
            }
            isSetTargetPosX = false;

            // Width and height come after any enemy ID. For EnemyUnit they are params 3 and 4, and
            // for the other targets params 2 and 3.
            var width = command.GetIntValue(index++);
            var height = command.GetIntValue(index++);
            var nav=TutorialManager.Instance.GetNavi();
            Debug.Log("Focus To " + pos.ToString());
            nav.ShowFocusByScreenPos(new Vector2(width, height), pos);
            yield break;
        }

        //   CmdSummon 召喚する. 
        IEnumerator CmdSummon(TutorialCommand command)
        {
            //   param1 対象のサーバID. 
            int index = 1;
            // SUMMON is force-unlocked only for the duration of the footer call, so the summon
            // goes through even while a script has the system locked.
            systemForceUnlock.Add(BattleUIManager.UISystemType.SUMMON);
            //   特定ライダー参加.
            var id= command.GetIntValue(index++);
            if (id == 0)
            {
                // An ID of 0 picks whichever rider can currently be summoned.
                BattleUIManager.Instance.FooterModule.SummonPossibleRider();
            }
            else
            {
                BattleUIManager.Instance.FooterModule.SummonRider(id);
            }
            systemForceUnlock.Remove(BattleUIManager.UISystemType.SUMMON);
            yield break;
        }
        //   CmdRecoverRider 回復する. 
        IEnumerator CmdRecoverRider(TutorialCommand command)
        {
            //   param1 対象のサーバID. 
            int index = 1;
            // BOOST is force-unlocked only around this call, in the same way as CmdSummon.
            systemForceUnlock.Add(BattleUIManager.UISystemType.BOOST);
            //   特定ライダー参加.
            var id = command.GetIntValue(index++);
            if (id == 0)
            {
                // An ID of 0 targets the rider with the least HP.
                BattleUIManager.Instance.FooterModule.RecoverLeastHpRider();
            }
            else
            {
                BattleUIManager.Instance.FooterModule.SummonRider(id);
            }
            systemForceUnlock.Remove(BattleUIManager.UISystemType.BOOST);
            yield break;
        }
        //   CmdSetupSpeacilSkill 特殊スキルゲージをセットする. 
        IEnumerator CmdSetupSpecialSkill(TutorialCommand command)
        {
            //   param1 対象のサーバID. 
            int index = 1;
            systemForceUnlock.Add(BattleUIManager.UISystemType.SPECIAL_SKILL);
            //   特定ライダー参加.
            var id = command.GetIntValue(index++);
            if (id == 0)
            {
                BattleUIManager.Instance.FooterModule.InsertSpecialSkillAvaiableRider();
            }
            else
            {
                BattleUIManager.Instance.FooterModule.InsertSpecialSkillRider(id);
            }
            // InjectTutorial reads this flag when the navigation ends, then fires the special
            // skill and keeps time stopped.
            isSetupSpecialSkill = true;
            systemForceUnlock.Remove(BattleUIManager.UISystemType.SPECIAL_SKILL);
            yield break;
        }
        //   CmdPointerAppearTo ポインターを出現させる. 
        IEnumerator CmdPointerAppearTo(TutorialCommand command)
        {
            //   param1 遅延時間.
            //   param2 ターゲット種別. 
            //   param3 offset座標X. 
            //   param4 offset座標Y. 
            int index = 1;
            // The delay is read as an integer and handed to the pointer as a float.
            float msec = command.GetIntValue(index++);
            var target = command.GetIntValue(index++);
            if (target >= (int)FocusTargetType.MAX)
            {
                // The index reported is that of the target parameter, which was just read.
                Debug.LogError("detects illigal argument[" + (index - 1) + "]." + command.Command + " " + target);
                yield break;
            }
            FocusTargetType targetType = (FocusTargetType)target;
            var prevIndex = index;
            Vector3 pos;
            if (!GetTargetPos(targetType, command,out pos ,ref index))
            {
                yield break;
            }
            //  カメラの位置が指定位置は、カメラの制約上補正が掛かる場合の処理. 
            if (isSetTargetPosX)
            {
                yield return WaitForCameraAim(targetType, command, prevIndex);
                if (!GetTargetPos(targetType, command, out pos, ref prevIndex))
                {
                    yield break;
                }
            }
            isSetTargetPosX = false;

            // As with focus, the offsets shift one position later when an enemy ID was consumed.
            int offsetX = command.GetIntValue(index++);
            int offsetY = command.GetIntValue(index++);
            var nav = TutorialManager.Instance.GetNavi();
            // Started as its own coroutine so the pointer animation keeps running while the
            // navigation moves on.
            StartCoroutine(nav.PointerAppearScreenSpace(pos, new Vector2(offsetX, offsetY), msec));
            yield break;
        }

        //   CmdPointerSwipeTo ポインターをスワイプさせる. 
        IEnumerator CmdPointerSwipeTo(TutorialCommand command)
        {
            //   param1 遅延時間.
            //   param2 ターゲット種別. 
            //   param3 offset座標X. 
            //   param4 offset座標Y. 
            //   param5 移動後offset座標X. 
            //   param6 移動後offset座標Y. 
            int index = 1;
            float msec = command.GetIntValue(index++);
            var target = command.GetIntValue(index++);
            if (target >= (int)FocusTargetType.MAX)
            {
                Debug.LogError("detects illigal argument[" + (index - 1) + "]." + command.Command + " " + target);
                yield break;
            }
            FocusTargetType targetType = (FocusTargetType)target;
            var prevIndex = index;
            Vector3 pos;
            if (!GetTargetPos(targetType, command,out pos ,ref index))
            {
                yield break;
            }
            //  カメラの位置が指定位置は、カメラの制約上補正が掛かる場合の処理. 
            if (isSetTargetPosX)
            {
                yield return WaitForCameraAim(targetType, command, prevIndex);
                if (!GetTargetPos(targetType, command, out pos, ref prevIndex))
                {
                    yield break;
                }
            }
            isSetTargetPosX = false;

            int offsetX = command.GetIntValue(index++);
            int offsetY = command.GetIntValue(index++);
            int toX = command.GetIntValue(index++);
            int toY = command.GetIntValue(index++);
            var nav = TutorialManager.Instance.GetNavi();
            // The swipe runs from the start offset to the end offset around the target and is
            // started in loop mode.
            StartCoroutine(nav.PointerSwipeScreenSpace(pos, new Vector3(offsetX, offsetY, 0), new Vector3(toX, toY, 0), msec,0, "loop"));
            yield break;
        }
        //   敵の状態変更で起動　IDを兼ねるのでLong型. 
        void OnEnemyStateChanged(TriggerType type, long roundUnitId)
        {
            DoTriggerTutorial(type, (obj) =>
            {
                return obj.targetValue == roundUnitId && obj.triggerType == type;
            });
        }
        public void OnEnemyDefeated(long roundUnitId)
        {
            OnEnemyStateChanged(TriggerType.EnemyDefeat, roundUnitId);
        }
        public void OnEnemyCreated(long roundUnitId)
        {
            OnEnemyStateChanged(TriggerType.EnemySpawn, roundUnitId);
        }
        public void OnEnemyInBattle(long roundUnitId)
        {
            OnEnemyStateChanged(TriggerType.EnemyInBattle, roundUnitId);
        }
        public void OnRiderHpChanged(int hp,int maxHp)
        {
            // HP is turned into a percentage: hp 30 of maxHp 120 gives 100 * 30 / 120 = 25. Any
            // LessHpRate trigger with a targetValue above 25, such as 30, fires. With maxHp 0 the
            // float division gives infinity or NaN, and neither matches a trigger.
            var hpRate = (TutorialAreaId*hp) / (float)maxHp;
            DoTriggerTutorial(TriggerType.LessHpRate, (obj) =>
            {
                return obj.targetValue >hpRate && obj.triggerType == TriggerType.LessHpRate;
            });
        }

        /// <summary>
        /// afterAction is passed as finalAction, so it runs once the triggered navigation has
        /// finished.
        /// </summary>
        void OnBattleStateChanged(TriggerType type, System.Action afterAction)
        {
            //   条件を満たすチュートリアルが起動したら終了. 
            if (!DoTriggerTutorial(type, (obj) =>
              {
                  // Only the type is compared, so a trigger of this type fires whatever its stored
                  // value.
                  return obj.triggerType == type;
              },null, null, (id)=> {
                  //   最終フェーズとして指定すれば、遅延実行も可能. 
                  if(afterAction!=null){
                      afterAction();
                  }
              }))
            {
                //   無かったらそのまま実行. 
                if (afterAction != null)
                {
                    afterAction();
                }
            }

        }
        public void OnRoundStart(int round_num, System.Action afterAction)
        {
            OnBattleStateChanged(TriggerType.RoundStart, afterAction);
        }
        public void OnRoundClear(int round_num, System.Action afterAction)
        {
            OnBattleStateChanged(TriggerType.RoundClear, afterAction);
        }
        public void OnBattleClear(System.Action afterAction)
        {
            OnBattleStateChanged(TriggerType.BattleClear, afterAction);
        }
        public void OnEnterFever()
        {
            OnBattleStateChanged(TriggerType.Fever, null);
        }
        public void OnCharacterSummonable()
        {
            OnBattleStateChanged(TriggerType.CharacterSummonable, null);
        }
        /// <summary>
        /// In the tutorial the real target is stored and this manager is returned in its place.
        /// Outside the tutorial the target passes through unchanged.
        /// </summary>
        public BattleCamera.IBattleCameraTarget InjectTutorialCamera(BattleCamera.IBattleCameraTarget target)
        {
            if (IsInTutorial())
            {
                originalTarget = target;
                return this;
            }
            else
            {
                return target;
            }
        }
        bool DoTriggerTutorial(TriggerType trigger, Predicate<TutorialTrigger> filter, Action<TutorialManager.NavigationId> tutorialAction = null, Action<TutorialManager.NavigationId> normalAction = null, Action<TutorialManager.NavigationId> finalAction=null)
        {
            // Uses the same filter for finding and removing, so every match is consumed even
            // though only the first, in insertion order, plays.
            var hitTriggerList = triggerList.FindAll(filter);
            if (hitTriggerList != null && hitTriggerList.Count > 0)
            {
                //   一回起動したら除去.  
                triggerList.RemoveAll(filter);
                var data = hitTriggerList[0];
                return InjectTutorial((TutorialManager.NavigationId)data.tutorialId, tutorialAction, normalAction, finalAction);
            }
            return false;
        }

        /// <summary>
        /// While pinned to an enemy, this returns the enemy X minus the focus offset X. Otherwise
        /// it defers to the wrapped target, or returns 0 when there is none.
        /// </summary>
        public float GetTargetPosX()
        {
            if (isSetTargetPosX)
            {
                var offset = cameraToViewOffset;
                return targetPosX-offset.x;
            }
            if (originalTarget != null)
            {
                return originalTarget.GetTargetPosX();
            }
            return 0;
        }

        public float GetLeftLimitPosX()
        {
            if (isSetTargetPosX)
            {
                //   減算して、現在比差分を加算. 
                var offset = originalTarget.GetLeftLimitPosX() - originalTarget.GetTargetPosX();
                // Keeps the wrapped target's gap between its left limit and its target. For
                // example, a left limit of 2 and a target of 10 give -8, and a pinned target X of
                // 5 then gives -3.
                return GetTargetPosX() + offset;
            }
            if (originalTarget != null)
            {
                return originalTarget.GetLeftLimitPosX();
            }
            return 0;
        }

        /// <summary>
        /// The area size always comes from the wrapped target, even while pinned.
        /// </summary>
        public int GetAreaSize()
        {
            if (originalTarget != null)
            {
                return originalTarget.GetAreaSize();
            }
            return 0;
        }

        /// <summary>
        /// Reports the camera as moving while pinned, so it travels to the enemy. Reports stopped
        /// when there is no wrapped target.
        /// </summary>
        public bool IsStop()
        {
            if (isSetTargetPosX)
            {
                return false;
            }
            if (originalTarget != null)
            {
                return originalTarget.IsStop();
            }
            return true;
        }

        /// <summary>
        /// Manual camera control is turned off while pinned and when there is no wrapped target.
        /// </summary>
        public bool IsManualEnabled()
        {
            if (isSetTargetPosX)
            {
                return false;
            }
            if (originalTarget != null)
            {
                return originalTarget.IsManualEnabled();
            }
            return false;
        }
    }
}
