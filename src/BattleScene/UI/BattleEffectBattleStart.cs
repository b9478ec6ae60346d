/*
 * Plays the battle-start sequence through its own camera and a carrier animation, then hands the
 * view back to the main camera. Awake swaps the effect camera in for the main camera and for the
 * background, hides the gauge and leaves the camera animation started but paused.
 * PlayEffectBattleStart resumes that animation and starts the carrier animation and two timers.
 * Listeners follow along through OnBattleStartEffectEvent: PlayStart at once, SummonLeader after
 * 0.5 s, then CameraAnimationComplete and PlayEnd after 3.133 s.
 */
namespace BattleScene.UI {
    using System;
    using UnityEngine;
    using Logic;

    /// <summary>
    /// バトル開始演出の「♪♪♪バァッーンッ！！♪♪♪」
    /// </summary>
    public class BattleEffectBattleStart : MonoBehaviour {

        /// <summary>
        /// ♪♪♪バァッーンッ！！♪♪♪全体終了時間
        /// </summary>
        public const float BattleStartEffectTotalTime = 6.0f;

        /// <summary>
        /// ♪♪♪バァッーンッ！！♪♪♪終了時間
        /// </summary>
        public const float BattleStartEffectTime = 3.133f;

        /// <summary>
        /// 移動終了からユーザー部隊が出現するまでの時間
        /// </summary>
        public const float RiderAppearTime = 0.5f;

        /// <summary>
        /// カメラアニメーション終了後にBGの移動を開始する待機時間
        /// </summary>
        public const float CarrierMoveStartWaitTime = 0.5f;

        /// <summary>
        /// バトルスタート演出終了時のリーダー初期位置からのずれ
        /// </summary>
        const float CarrierAnimationMoveDistance = 15.068588f;
        const float CarrierAnimationInitialPosXOffset = 21.070808f;

        [SerializeField]
        GameObject battleStartCameraObj;

        [SerializeField]
        Effect.CameraAnimation cameraAnimation = null;

        [SerializeField]
        Effect.CarrierAnimation carrierAnimation = null;

        /// <summary>
        /// Stored by SetUserCarrier and handed to the carrier animation, so SetUserCarrier must run
        /// before PlayEffectBattleStart.
        /// </summary>
        BattleCarrier carrier;

        public enum BattleStartEffectEvent {

            PlayStart,
            SummonLeader,
            CameraAnimationComplete,
            PlayEnd,
        }

        public event System.Action<BattleStartEffectEvent> OnBattleStartEffectEvent;

        void Awake() {

            var battleStartCamera = battleStartCameraObj.GetComponent< Camera >();
            // Field of view is copied from the main camera before that camera is deactivated
            // below.
            battleStartCamera.fieldOfView = BattleCamera.MainCamera.fieldOfView;
            // Background tiles follow the effect camera in Dynamic mode until the end timer
            // returns them to the main camera in Linear mode.
            Singleton< BattleBG >.Instance.SetTargetCamera(battleStartCamera, BattleBG.CameraBehaviorHint.Dynamic);

            BattleManager.SetMain3DCamera(battleStartCamera);

            BattleCamera.MainCamera.gameObject.SetActive(false);

            // ゲージは最初に非表示しておき、演出終了時に戻す
            Singleton< BattleUIManager >.Instance.BattleEffect.SetGaugeVisible(false);

            StartCameraAnimation();
            // Paused right after starting, so PlayEffectBattleStart only needs Resume.
            cameraAnimation.Pause();
        }

        /// <summary>
        /// Example: posX = 10 moves the effect camera 10 units toward -x and gives the animation a
        /// base offset of (10, 0, 0).
        /// </summary>
        public void SetCameraBasePositionX(float posX) {
            var offset = new Vector3(posX, 0, 0);
            battleStartCameraObj.transform.position -= offset;

            cameraAnimation.SetBasePosition(offset);
        }

        public void SetUserCarrier(BattleCarrier carrier) {

            var pos = carrier.GetPos(BattleCarrier.CarrierAlignment.Center);
            // Example: a carrier centered at x = 0 is stored at x = -15.068588.
            pos.x -= CarrierAnimationMoveDistance;

            carrier.SetPos(pos, BattleCarrier.CarrierAlignment.Center);
            this.carrier = carrier;
        }

        public void PlayEffectBattleStart() {

            if (OnBattleStartEffectEvent != null) {
                OnBattleStartEffectEvent(BattleStartEffectEvent.PlayStart);
            }

            Singleton< BattleResourceManager >.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.BattleStartEffect);

            cameraAnimation.Resume();
            StartCarrierAnimation();

            // Both timers start in the same call, so SummonLeader fires 0.5 s after PlayStart
            // while the camera and carrier animations are still running.
            BattleManager.NonStopTimeWaitCoroutine(() => {   // （「スローの影響を受けないタイマー」）を使う
                if (OnBattleStartEffectEvent != null) {
                    OnBattleStartEffectEvent(BattleStartEffectEvent.SummonLeader);
                }
            }, CarrierMoveStartWaitTime);

            BattleManager.NonStopTimeWaitCoroutine(() => {  // （「スローの影響を受けないタイマー」）を使う
                // 「♪♪♪バァッーンッ！！♪♪♪」終了時
                Singleton< BattleUIManager >.Instance.BattleEffect.SetGaugeVisible(true);

                // Undoes each camera change Awake made: background camera and mode, main camera
                // active again, and the main 3D camera override cleared with null.
                Singleton< BattleBG >.Instance.SetTargetCamera(BattleCamera.MainCamera, BattleBG.CameraBehaviorHint.Linear);
                BattleCamera.MainCamera.gameObject.SetActive(true);
                BattleManager.SetMain3DCamera(null);

                if (OnBattleStartEffectEvent != null) {
                    // CameraAnimationComplete always reaches listeners before PlayEnd, back to
                    // back in the same call.
                    OnBattleStartEffectEvent(BattleStartEffectEvent.CameraAnimationComplete);
                    OnBattleStartEffectEvent(BattleStartEffectEvent.PlayEnd);
                }
            }, BattleStartEffectTime);
        }

        public void Destroy() {
            // Destroys the whole effect object, not just this component; OnDestroy then drops the
            // references.
            Destroy(this.gameObject);
        }

        // カメラの移動開始
        void StartCameraAnimation() {
            var assets = Singleton< Logic.BattleResourceManager >.Instance.GetLoadedAssets();
            var cameraAnimClip = assets.GetAnimationClip(
                App.BattleBatchAssetLoader.GetPreloadAnimationClipId(
                    App.BattleBatchAssetLoader.PreloadAnimationClipKey.CameraBattleStart));

            cameraAnimation.clip = cameraAnimClip;
            cameraAnimation.Play(false);
        }

        // キャリアの移動開始
        void StartCarrierAnimation() {
            var assets = Singleton< Logic.BattleResourceManager >.Instance.GetLoadedAssets();
            var carrierAnimClip = assets.GetAnimationClip(
                App.BattleBatchAssetLoader.GetPreloadAnimationClipId(
                    App.BattleBatchAssetLoader.PreloadAnimationClipKey.CarrierBattleStart));

            carrierAnimation.StartCameraAnimation(carrierAnimClip, CarrierAnimationInitialPosXOffset, this.carrier);
        }

        void OnDestroy() {
            battleStartCameraObj = null;
            cameraAnimation = null;
            carrierAnimation = null;
            carrier = null;
        }
    }
}
