/*
 * Plays the end-of-battle presentation. Callers first register the user models, the enemy models
 * and the carrier position. PlayEffectBattleClear then stops audio, freezes the battle and picks
 * one of two coroutine chains from the win condition, or for the "or time limit" conditions from
 * whether the round timer reached zero. The defeat chain zooms in on and blows up defeated
 * enemies, waits for the battle-clear notification, then shows escaped enemies retreating and the
 * user characters posing. The escape chain does the retreat and pose, then moves the user
 * characters away and chases them with the camera. Both chains end with the BattleClear state
 * effect, whose callback freezes the user animations and invokes the completion action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleScene.Logic;
using App;
using App.Model;
using static App.Model.Round;
using Effect;

namespace BattleScene.UI
{
    /// <summary>
    /// Awake registers with BattleConditionNotifier for the current round's condition type, so
    /// BattleUserState must already hold a round. All Set* calls must happen before
    /// PlayEffectBattleClear, which reads the carrier position and the user models when it lays out
    /// the formation.
    /// </summary>
    public class BattleEffectBattleClear : MonoBehaviour
    {
        private const float EnemyDefeatSlowRate = 0.5f; // スロー中の再生速度

        private const float EnemyDefeatZoomInExplosionWaitTime = 0.5f; // 爆発ズームインの再生が終了してから、爆発エフェクトによるスロー再生終了までの待機時間

        private const float EnemyDefeatZoomOutExplosionWaitTime = 0.5f; // 敵撃破ズームアウトアニメーションの再生開始から、撃破演出開始までの待機時間

        private const float EnemyDefeatAfterDisappearWaitTime = 0.5f; // 敵消滅から、演出開始までの待機時間

        private const float EnemyBeforeStepBackWaitTime = 0.5f; // カメラアニメーション開始後のステップバックアニメーション開始までの時間

        private const float EnemyAfterRetreatWaitTime = 0.7f; // 敵の撤退演出が終了してから、逃走演出開始までの待機時間

        private const float UserCharacterPoseBeforeBGMWait = 0.5f; // ポーズ開始から、BGM開始までの待機時間

        private const float UserCharacterPoseAfterBGMWait = 0.5f; // BGM開始から、逃走演出開始までの待機時間

        private const float MoveUserCharactersWaitTime = 2.0f; // 主人公たちの移動にかかる時間

        private const float ChaseUserCharactersWaitTime = 1.0f; // バトルクリアチェイスが終了してから、主人公たちのポーズ再生開始までの待機時間

        /// <summary>
        /// MoveTo spreads UserCharactersMoveToVariation over this time: 40 units over 14 s is about
        /// 2.86 units per second. MoveUserCharacters waits only 2 s, and MoveTo also stops once
        /// isStateAnimationCompleted is set, so the full 40 units need not be covered.
        /// </summary>
        private const float UserCharactersMoveToTime = 14.00f; // 主人公がbattle_clear.battleanim_フレーム画面外に消えるまでの時間は1.282f  * 沿うように帳尻合わせをしている

        /// <summary>
        /// StepBackTo waits this long before moving, and EnemyStepbackAnimation passes the clip
        /// length minus this value as the move time. For a 1.0 s clip, the model holds for 0.2 s,
        /// then slides for 0.8 s, ending with the clip.
        /// </summary>
        private const float StepBackReadyTime = 0.2f; // ステップバックの溜めのフレーム数はs10axe_s10axe001なら11フレーム/60fps=0.183秒 + 演出をかぶって再生できるようバッファを持つ

        [SerializeField]
        private GameObject battleClearCamera = null; // バトルクリア専用のカメラ

        [SerializeField]
        private CameraAnimation cameraAnimation = null; // バトルクリアカメラアニメーション for uGUI

        private Action OnComplete = null; // 演出完了時に呼ぶコールバック

        private WinCondition winCondition; // 勝利条件

        private Vector3 carrierPosition = Vector3.zero; // キャリアの位置

        /// <summary>
        /// Set only by OnBattleClear. The defeat chain blocks on it before showing escapes and the
        /// user pose.
        /// </summary>
        private bool isBattleCleared = false; // 戦闘が終了したかのフラグ(BE71_INCL_054_01.バトル終了後の行動方針 より)

        /// <summary>
        /// Set in the BattleClear state callback. Every running MoveTo loop checks it and stops, so
        /// characters stop moving when the state effect finishes.
        /// </summary>
        private bool isStateAnimationCompleted = false;

        private List<UserCharacterModelWithInformation> userCharacterModels = new List<UserCharacterModelWithInformation>(); // ユーザーキャラオブジェクトの3Dモデル

        private List<EnemyCharacterModelWithInformation> enemyCharacterModels = new List<EnemyCharacterModelWithInformation>(); // 敵キャラオブジェクトの3Dモデル

        private static readonly List<BattleResourceManager.SystemAndBattleCommonSEId> SEWhiteList = new List<BattleResourceManager.SystemAndBattleCommonSEId>()
        {
            // battle_clear.battleanimx_本体の設定と合わせる
            BattleResourceManager.SystemAndBattleCommonSEId.BossDefeated, // DF_Boss_Defeat
            BattleResourceManager.SystemAndBattleCommonSEId.LargeExplosion, // DF_Boss_Defeat_Explode
            BattleResourceManager.SystemAndBattleCommonSEId.Retreat, // LoseAway-1
            BattleResourceManager.SystemAndBattleCommonSEId.ItemDropRare // LC_gem_level_02_KIRAKIRA
        };

        /// <summary>
        /// Models are hidden by adding this offset, which drops them 1000 units below the scene.
        /// They are shown again by subtracting it, so each add must be matched by exactly one
        /// subtract.
        /// </summary>
        private static readonly Vector3 ModelHiddenOffset = new Vector3(8.00f, -1000.00f, 0.00f); // モデルが画面外に外れた時に移動させる空間

        private static readonly Vector3 UserCarrierPositionOffset = new Vector3(7.5f, 0f, 0f); // userとしてステップバックする時のオフセット

        private static readonly Vector3 EnemyStepBackMoveToVariation = new Vector3(1.5f, 0f, 0f); // 撤退時のステップバックの移動量

        private static readonly Vector3 UserCharactersMoveToVariation = new Vector3(40f, 0f, 0f); // プレイヤーたちの撤退時のステップバックの移動量

        /// <summary>
        /// Indexed by DeckIndex in SetUserCharacterFormation, so a deck index must be 0 to 6 for
        /// the seven slots here. Offsets are relative to the carrier position.
        /// </summary>
        private static readonly List<Vector3> UserCharacterFormation = new List<Vector3> // キャラクターのフォーメーション座標オフセット
        {
            new Vector3(8.5f, 0f, 0f),
            new Vector3(8.5f, 0f, 1.5f),
            new Vector3(8.5f, 0f, -1.5f),
            new Vector3(6.5f, 0f, 1f),
            new Vector3(6.5f, 0f, -1f),
            new Vector3(6.5f, 0f, 2.5f),
            new Vector3(6.5f, 0f, -2.5f)
        };

        /// <summary>
        /// Pairs an effect model with its deck index, which picks the formation slot, and a
        /// finisher flag.
        /// </summary>
        private class UserCharacterModelWithInformation
        {
            public UserCharacterModelWithInformation(BattleModelForEffect model, int deckIndex, bool isFinisher)
            {
                Model = model;
                DeckIndex = deckIndex;
                IsFinisher = isFinisher;
            }

            public BattleModelForEffect Model { get; private set; }

            public int DeckIndex { get; private set; }

            public bool IsFinisher { get; private set; }
        }

        /// <summary>
        /// Pairs an effect model with its enemy and lose type. The lose type decides whether the
        /// defeat steps or the retreat steps handle it.
        /// </summary>
        private class EnemyCharacterModelWithInformation
        {
            public EnemyCharacterModelWithInformation(BattleModelForEffect model, EnemyLoseType type, EnemyCharacter enemy)
            {
                Model = model;
                Type = type;
                Enemy = enemy;
            }

            public BattleModelForEffect Model { get; private set; }

            public EnemyLoseType Type { get; private set; }

            public EnemyCharacter Enemy { get; private set; }
        }

        public enum EnemyLoseType
        {
            Defeated,
            Escaped
        }

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// The callback is removed again in OnDestroy.
        /// </summary>
        private void Awake()
        {
            IsPlaying = false;

            BattleConditionNotifier.Instance.AddBattleClearCallback(
                this,
                BattleUserState.Instance.CurrentRound.condition_type,
                new BattleConditionNotifier.BattleConditionCallback<int>(OnBattleClear)
            );
        }

        private void OnBattleClear(BattleConditionNotifier.BattleConditionType type, int winCondition)
        {
            isBattleCleared = true;
        }

        /// <summary>
        /// ユーザーキャラクターの3Dモデルを作成
        /// </summary>
        public void SetUserCharacter(long unitId, BattleModel battleModel, int deckIndex, bool isFinisher)
        {
            BattleModelForEffect model = new BattleModelForEffect(unitId, null, true, false);

            // Spawns hidden under the battle model's place. SetUserCharacterFormation later
            // overwrites this position with the formation slot, still hidden.
            model.SetPosition(battleModel.GetPos() + ModelHiddenOffset);
            model.SetRotation(battleModel.GetTransform().rotation.eulerAngles);
            model.SetScale(battleModel.GetScale());
            model.SetLayer(LayerMask.NameToLayer(BattleManager.LayerMask3D));
            model.ApplyAmbientColor();
            model.Activate();

            // The pose animation is already set while hidden, so characters are mid-pose when
            // ZoomOutUserCharacters reveals them.
            model.SetAnimation(BattleModelForEffectAnim.AnimationType.Pose, null);

            var userModel = new UserCharacterModelWithInformation(model, deckIndex, isFinisher);

            userCharacterModels.Add(userModel);
        }

        /// <summary>
        /// 対象敵キャラクター情報つきの3Dモデルを作成
        /// </summary>
        public void SetEnemyCharacter(EnemyCharacter enemy, BattleModel battleModel, EnemyLoseType type)
        {
            BattleModelForEffect model = new BattleModelForEffect(enemy.GetResourceUnitID(), null, true, false); // エネミー情報から扱いやすいリソースIDに変換

            model.SetPosition(battleModel.GetPos());
            model.SetRotation(battleModel.GetTransform().rotation.eulerAngles);
            model.SetScale(battleModel.GetScale());
            model.SetLayer(LayerMask.NameToLayer(BattleManager.LayerMask3D));
            model.ApplyAmbientColor();

            // Defeated enemy models are built without Activate. Escaped ones are activated at once
            // so their step-back and retreat can be seen.
            if (type != EnemyLoseType.Defeated) // 逃走だけ直ちにオブジェクトを有効化する
            {
                model.Activate();
            }

            var enemyModel = new EnemyCharacterModelWithInformation(model, type, enemy);

            // Putting bosses at index 0 makes every filtered list's first entry a boss when one
            // exists. That entry receives the focus flag and anchors the camera animations.
            if (enemy.IsBoss() == true) // ボスが撤退するバグの修正のためにボスを先頭に
            {
                enemyCharacterModels.Insert(0, enemyModel);
            }
            else
            {
                enemyCharacterModels.Add(enemyModel);
            }
        }

        /// <summary>
        /// Flags the first defeated enemy, which is a boss if any boss was defeated. Does nothing
        /// when no enemy was defeated.
        /// </summary>
        public void SetLastDefeatEnemyFocused()
        {
            List<EnemyCharacterModelWithInformation> defeatedEnemies = enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Defeated);

            if (defeatedEnemies.IsNullOrEmpty() == false)
            {
                defeatedEnemies[0].Enemy.SetIsLastDefeatedEnemyFocused();
            }
        }

        /// <summary>
        /// 使用ユーザーのキャリア位置情報をセットします
        /// </summary>
        /// <param name="position"></param>
        public void SetUserCarrier(Vector3 position)
        {
            carrierPosition = position;
        }

        /// <summary>
        /// ユーザーの3Dモデルのフォーメーションをキャリア位置から投げ飛ばした先の座標に変更します
        /// </summary>
        private void SetUserCharacterFormation()
        {
            // Example: carrier (0,0,0) and deck index 1 give (8.5,0,1.5) plus the hidden offset,
            // that is (16.5,-1000,1.5). Revealing later yields (8.5,0,1.5).
            if (userCharacterModels.IsNullOrEmpty() == false)
            {
                foreach (var model in userCharacterModels)
                {
                    model.Model.SetPosition(carrierPosition + UserCharacterFormation[model.DeckIndex] + ModelHiddenOffset);
                }
            }
        }

        /// <summary>
        /// 本戦用の2Dカメラを消して、バトルクリア専用の2Dカメラのビューポートを本戦用に設定する
        /// </summary>
        private void SetCamera()
        {
            // Points the background at the clear camera, registers it as the main 3D camera (which
            // IsSetCamera checks), and deactivates the normal battle camera.
            Camera clearCamera = battleClearCamera.GetComponent<Camera>();

            Singleton<BattleBG>.Instance.SetTargetCamera(clearCamera, BattleBG.CameraBehaviorHint.Dynamic);

            BattleManager.SetMain3DCamera(clearCamera);

            BattleCamera.MainCamera.gameObject.SetActive(false);
        }

        /// <summary>
        /// バトルクリア用のカメラを現在使用しているかどうか
        /// </summary>
        private bool IsSetCamera()
        {
            // No main 3D camera registered counts as not switched, so StartCameraAnimation will
            // call SetCamera.
            Camera now = BattleManager.GetMain3DCamera();

            if (now == null)
            {
                return false;
            }

            Camera clear = battleClearCamera.GetComponent<Camera>();

            return now == clear;
        }

        /// <summary>
        /// バトルクリア専用の2Dカメラを消して、バトルクリア専用の2Dカメラのビューポートを本戦用に設定する
        /// </summary>
        private void UnsetCamera()
        {
            // Each step runs only when its object still exists, since this is called from
            // OnDestroy while other battle objects may already be torn down. The main 3D camera
            // registration is cleared last.
            if (Singleton<BattleBG>.CachedInstance != null)
            {
                (Singleton<BattleBG>.CachedInstance).SetTargetCamera(BattleCamera.MainCamera, BattleBG.CameraBehaviorHint.Linear);
            }

            if ((BattleCamera.MainCamera != null) && (BattleCamera.MainCamera.gameObject != null))
            {
                BattleCamera.MainCamera.gameObject.SetActive(true);
            }

            BattleManager.SetMain3DCamera(null);
        }

        /// <summary>
        /// Stops BGM and SE, then registers the presentation's SE ids on the whitelist, sets game
        /// speed to UIStop and hides header and footer before any chain starts. The action is
        /// stored and later called without a null check, so it must be non-null.
        /// </summary>
        public void PlayEffectBattleClear(WinCondition winCondition, Action action)
        {
            IsPlaying = true;

            // BGMを停止
            Singleton<BattleResourceManager>.Instance.StopBGM();
            // SEを停止
            Singleton<BattleResourceManager>.Instance.StopSE();
            // バトルクリア演出で再生するSEをホワイトリストに登録
            foreach (var seId in SEWhiteList)
            {
                Singleton<BattleResourceManager>.Instance.AddSEWhiteList(seId);
            }

            Singleton<BattleGameTimeController>.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;

            Singleton<BattleUIManager>.Instance.FooterModule.HideImmediate();
            Singleton<BattleUIManager>.Instance.HeaderModule.HideImmediate(this);

            OnComplete = action;
            this.winCondition = winCondition;

            Camera clearCamera = battleClearCamera.GetComponent<Camera>();

            // Copying the field of view keeps the framing unchanged when the view switches from
            // the battle camera to the clear camera.
            clearCamera.fieldOfView = BattleCamera.MainCamera.fieldOfView;

            // Must run before either chain, because ZoomOutUserCharacters reveals models by
            // subtracting the hidden offset that this step applies.
            SetUserCharacterFormation();

            switch (this.winCondition)
            {
                case WinCondition.EnemiesDefeat:
                case WinCondition.BossDefeat:
                    StartCoroutine(PlayEffectBattleClearEnemyDefeatedInternal());
                    break;

                case WinCondition.DistancePass:
                case WinCondition.TimeLimit:
                    StartCoroutine(PlayEffectBattleClearEnemyEscapedInternal());
                    break;

                case WinCondition.EnemiesDefeatOrTimeLimit:
                case WinCondition.BossDefeatOrTimeLimit:
                    ChoosePerformance();
                    break;

                default:
                    // Win conditions not listed above skip the presentation and complete at once.
                    PlayEffectBattleClearComplete();
                    break;
            }
        }

        private void ChoosePerformance()
        {
            // A remaining time of about zero means the round ended on time, so the escape
            // presentation plays. Otherwise enemies were beaten and the defeat presentation plays.
            if (Mathf.Approximately(BattleUserState.Instance.GetRoundRemainTime(), 0f) == true)
            {
                StartCoroutine(PlayEffectBattleClearEnemyEscapedInternal());
            }
            else
            {
                StartCoroutine(PlayEffectBattleClearEnemyDefeatedInternal());
            }
        }

        private IEnumerator PlayEffectBattleClearEnemyDefeatedInternal()
        {
            // Both zoom coroutines index the first defeated enemy, so they run only when at least
            // one exists.
            if (IsDefeatedEnemyExist() == true)
            {
                yield return StartCoroutine(ZoomInDefeatedEnemy());

                yield return StartCoroutine(ZoomOutDefeatedEnemy());
            }

            // Blocks until OnBattleClear has fired. If the notification came earlier, this passes
            // on the first frame.
            yield return new WaitUntil(() => { bool condition = true; return isBattleCleared == condition; });

            // Returns at once when no enemy escaped, so the chain continues straight to the user
            // pose.
            yield return StartCoroutine(ZoomOutEscapedEnemy());

            yield return StartCoroutine(ZoomOutUserCharacters());

            // The callback fires when the state effect ends. It sets the flag that halts MoveTo,
            // freezes each user model's animation and then completes.
            BattleUIManager.Instance.EffectBattleState.Play(
                BattleEffectBattleState.EffectState.BattleClear,
                (BattleEffectBattleState.EffectState state) =>
                {
                    isStateAnimationCompleted = true;

                    foreach (var userModel in userCharacterModels)
                    {
                        userModel.Model.SetAnimationSpeed(0f);
                    }

                    PlayEffectBattleClearComplete();
                }
            );
        }

        private IEnumerator PlayEffectBattleClearEnemyEscapedInternal()
        {
            // Unlike the defeat chain, this chain neither waits for isBattleCleared nor zooms on
            // defeated enemies. It adds the move-away and chase steps.
            yield return StartCoroutine(ZoomOutEscapedEnemy());

            yield return StartCoroutine(ZoomOutUserCharacters());

            yield return StartCoroutine(MoveUserCharacters());

            yield return StartCoroutine(ChaseUserCharacters());

            BattleUIManager.Instance.EffectBattleState.Play(
                BattleEffectBattleState.EffectState.BattleClear,
                (BattleEffectBattleState.EffectState state) =>
                {
                    foreach (var userModel in userCharacterModels)
                    {
                        isStateAnimationCompleted = true;

                        userModel.Model.SetAnimationSpeed(0f);
                    }

                    PlayEffectBattleClearComplete();
                }
            );
        }

        private void PlayEffectBattleClearComplete()
        {
            // The whitelist is cleared before the completion action, so the registered SE ids stay
            // allowed only for the length of the presentation.
            Singleton<BattleResourceManager>.Instance.ClearSEWhiteList();

            OnComplete();
        }

        private bool IsDefeatedEnemyExist()
        {
            List<EnemyCharacterModelWithInformation> defeatedEnemies = enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Defeated);

            return defeatedEnemies.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Switches to the clear camera on first use. It then loads the preloaded clip for the key,
        /// anchors the animation at basePosition, plays it and activates the camera object.
        /// </summary>
        private void StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey key, Vector3 basePosition)
        {
            if (IsSetCamera() == false)
            {
                SetCamera();
            }

            var assets = BattleResourceManager.Instance.GetLoadedAssets();
            var clip = assets.GetAnimationClip(BattleBatchAssetLoader.GetPreloadAnimationClipId(key));

            cameraAnimation.clip = clip;
            cameraAnimation.SetBasePosition(basePosition);
            cameraAnimation.Play(false);

            battleClearCamera.SetActive(true);
        }

        private IEnumerator ZoomInDefeatedEnemy()
        {
            var defeatedEnemies = enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Defeated);

            // The camera is anchored at the first defeated enemy, a boss if one was defeated.
            StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraZoomInEnemyAndExplosion, defeatedEnemies[0].Model.GetPosition());

            // The camera clip is held paused, and the game runs at slow speed, until that enemy's
            // defeat animation starts. The clip then resumes in step with it.
            cameraAnimation.Pause();

            BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.Slow;

            yield return new WaitUntil(() => { bool condition = true; return defeatedEnemies[0].Enemy.IsDefeatAnimStarted() == condition; });

            cameraAnimation.Resume();

            // After the enemy becomes removable and a further 0.5 s passes, game speed returns to
            // UIStop.
            yield return new WaitUntil(() => { bool condition = true; return defeatedEnemies[0].Enemy.IsRemovable() == condition; });

            yield return new WaitForSeconds(EnemyDefeatZoomInExplosionWaitTime);

            BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;
        }

        private IEnumerator ZoomOutDefeatedEnemy()
        {
            var defeatedEnemies = enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Defeated);

            StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraZoomOutEnemyAndExplosion, defeatedEnemies[0].Model.GetPosition());

            // Every defeated enemy explodes, but the camera follows only the first.
            foreach (var defeatedEnemy in defeatedEnemies)
            {
                BattleUIManager.Instance.BattleEffect.CreateLargeExplosion(defeatedEnemy.Model.GetPosition(), true);
            }

            yield return new WaitForSeconds(EnemyDefeatZoomOutExplosionWaitTime);

            // After the explosion wait, defeated models are moved off-screen with the hidden
            // offset rather than destroyed. OnDestroy destroys them.
            foreach (var defeatedEnemy in defeatedEnemies)
            {
                defeatedEnemy.Model.SetPosition(defeatedEnemy.Model.GetPosition() + ModelHiddenOffset);
            }

            yield return new WaitForSeconds(EnemyDefeatAfterDisappearWaitTime);
        }

        private IEnumerator ZoomOutEscapedEnemy()
        {
            var escapedEnemies = enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Escaped);

            if (escapedEnemies.IsNullOrEmpty() == true)
            {
                yield break;
            }

            // For distance and time conditions, the escape zoom always plays. For defeat
            // conditions it plays only when nothing was defeated, otherwise the camera keeps the
            // clip started last.
            switch (winCondition)
            {
                case WinCondition.DistancePass:
                case WinCondition.TimeLimit:
                    StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraZoomOutEnemy, escapedEnemies[0].Model.GetPosition());
                    break;

                case WinCondition.EnemiesDefeat:
                case WinCondition.BossDefeat:
                case WinCondition.EnemiesDefeatOrTimeLimit:
                case WinCondition.BossDefeatOrTimeLimit:
                    if (enemyCharacterModels.FindAll(enemy => enemy.Type == EnemyLoseType.Defeated).IsNullOrEmpty() == true) // 通常クリアで敵が撤退していたら
                    {
                        StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraZoomOutEnemy, escapedEnemies[0].Model.GetPosition());
                    }
                    break;
            }

            yield return new WaitForSeconds(EnemyBeforeStepBackWaitTime);

            // Counts outstanding step-backs. The counter goes up before each start and down in
            // each completion callback, so with 3 escaped enemies it reaches 3 and the wait ends
            // when it returns to 0.
            var enemyStepBackCompletedCount = 0;

            foreach (var escapedEnemy in escapedEnemies)
            {
                enemyStepBackCompletedCount++;

                // The callback runs on every animation event other than Start, so each enemy must
                // report completion at least once for the count to reach zero.
                EnemyStepbackAnimation(escapedEnemy.Model, () =>
                    {
                        enemyStepBackCompletedCount--;
                    }
                );
            }

            yield return new WaitUntil(() => { return enemyStepBackCompletedCount == 0; });

            var enemyRetreatEffectCompletedCount = 0;

            foreach (var escapedEnemy in escapedEnemies)
            {
                enemyRetreatEffectCompletedCount++;

                // Same counting as above for the retreat effects, played at each model's position
                // and scale.
                BattleUIManager.Instance.BattleEffect.PlayRetreatEffect(escapedEnemy.Model.GetPosition(), escapedEnemy.Model.GetScaleVector(), () =>
                    {
                        enemyRetreatEffectCompletedCount--;
                    }
                );
            }

            yield return new WaitUntil(() => { return enemyRetreatEffectCompletedCount == 0; });

            foreach (var escapedEnemy in escapedEnemies) // 後始末
            {
                // Only the view object is deactivated. The model itself is kept until OnDestroy.
                escapedEnemy.Model.viewObj.SetActive(false);
            }

            yield return new WaitForSeconds(EnemyAfterRetreatWaitTime);
        }

        private IEnumerator ZoomOutUserCharacters()
        {
            // Subtracts the offset added in SetUserCharacterFormation, placing each character at
            // its formation slot next to the carrier.
            foreach (var userModel in userCharacterModels) // モデルを可視化しておく
            {
                userModel.Model.SetPosition(userModel.Model.GetPosition() - ModelHiddenOffset);
            }

            // Anchored at carrier plus (7.5,0,0) through GetUserBasePosition, the same anchor the
            // chase camera uses.
            StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraZoomOutRider, GetUserBasePosition());

            yield return new WaitForSeconds(UserCharacterPoseBeforeBGMWait);

            // バトルクリアの演出に合わせるためのBGMを再生
            BattleResourceManager.Instance.PlayBGM("JNG1001", -1f);

            yield return new WaitForSeconds(UserCharacterPoseAfterBGMWait);
        }

        private IEnumerator MoveUserCharacters()
        {
            // Starts a Move animation on every user model. Movement begins on each model's own
            // Start event, and after the fixed 2 s the chase camera starts while they are still
            // moving.
            foreach (var userModel in userCharacterModels)
            {
                UserCharacterMoveAnimation(userModel.Model);
            }

            yield return new WaitForSeconds(MoveUserCharactersWaitTime);
        }

        private IEnumerator ChaseUserCharacters()
        {
            StartCameraAnimation(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraChaseRider, GetUserBasePosition());

            yield return new WaitForSeconds(ChaseUserCharactersWaitTime);
        }

        /// <summary>
        /// Destroys the whole GameObject, which triggers OnDestroy and its camera and model
        /// teardown.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Restores the battle camera first, then unregisters the clear callback. It then
            // destroys every effect model and drops all references, so no method that uses the
            // model lists may run afterwards.
            UnsetCamera();

            if (BattleConditionNotifier.CachedInstance != null)
            {
                BattleConditionNotifier.CachedInstance.RemoveBattleClearCallback(this);
            }

            foreach (var userModel in userCharacterModels)
            {
                userModel.Model.Destroy();
            }

            userCharacterModels.Clear();

            foreach (var enemyModel in enemyCharacterModels)
            {
                enemyModel.Model.Destroy();
            }

            enemyCharacterModels.Clear();

            battleClearCamera = null;
            cameraAnimation = null;
            OnComplete = null;
            userCharacterModels = null;
            enemyCharacterModels = null;
        }

        private void EnemyStepbackAnimation(BattleModelForEffect model, Action action)
        {
            // On Start, the step-back slide begins with a duration of clip length minus the
            // wind-up. If the clip is no longer than StepBackReadyTime, the duration is zero or
            // less and MoveTo does not move the model.
            model.SetAnimation(BattleModelForEffectAnim.AnimationType.StepBack, (type, eventType, length) =>
                {
                    if (eventType == BattleModelForEffectAnim.AnimationEventType.Start)
                    {
                        StartCoroutine(StepBackTo(model, EnemyStepBackMoveToVariation, length - StepBackReadyTime));
                    }
                    else
                    {
                        // Every event other than Start counts as completion, and the caller's
                        // counter relies on this to reach zero.
                        action?.Invoke();
                    }
                }
            );
        }

        private void UserCharacterMoveAnimation(BattleModelForEffect model)
        {
            model.SetAnimation(BattleModelForEffectAnim.AnimationType.Move, (type, eventType, length) =>
                {
                    if (eventType == BattleModelForEffectAnim.AnimationEventType.Start)
                    {
                        // Only the Start event starts the move, and this animation has no
                        // completion callback. MoveUserCharacters waits a fixed time instead.
                        StartCoroutine(MoveTo(model, UserCharactersMoveToVariation, UserCharactersMoveToTime));
                    }
                }
            );
        }

        /// <summary>
        /// 対象をvariationに移動させます
        /// </summary>
        private IEnumerator MoveTo(BattleModelForEffect model, Vector3 variation, float time)
        {
            float elapsedTotalTime = 0f;

            // Each frame the model moves by variation times deltaTime divided by time, so after
            // time seconds the total shift is about variation. Because the last frame's full delta
            // is applied, the total can exceed variation by up to one frame's share.
            while (elapsedTotalTime < time)
            {
                // Checked before each step, so movement stops within a frame once the BattleClear
                // state effect has finished.
                if (isStateAnimationCompleted == true)
                {
                    break;
                }

                elapsedTotalTime +=Time.deltaTime;

                Vector3 targetPosition = model.GetPosition();

                targetPosition = targetPosition + variation * Time.deltaTime / time;

                model.SetPosition(targetPosition);

                yield return null;
            }
        }

        private IEnumerator StepBackTo(BattleModelForEffect model, Vector3 variation, float time)
        {
            // Holds for the wind-up, then runs MoveTo as a nested enumerator inside this
            // coroutine.
            yield return new WaitForSeconds(StepBackReadyTime);

            yield return MoveTo(model, variation, time);
        }

        private Vector3 GetUserBasePosition()
        {
            // Anchor for the user-character camera clips, 7.5 units along x from the carrier.
            return carrierPosition + UserCarrierPositionOffset;
        }
    }
}
