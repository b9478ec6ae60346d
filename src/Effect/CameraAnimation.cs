/*
 * Drives this camera from an animated locator. Play rebuilds an Animation component on
 * cameraAnimation, plays clip (and enemyPosClip on enemyRoot when both exist), and enables the
 * component. Each LateUpdate copies the locator's transform onto the camera and reads near clip,
 * far clip and field of view from the locator's local scale x, y and z. In main camera tracking
 * mode it copies those values from BattleCamera.MainCamera instead. Once the clip's length has
 * elapsed the component disables itself, and OnDisable restores the camera settings saved in
 * Initialize and removes the Animation components.
 */
using UnityEngine;
namespace Effect
{
    public class CameraAnimation : MonoBehaviour
    {
        public GameObject cameraAnimation;
        public AnimationClip clip;
        public AnimationClip enemyPosClip;
        [SerializeField]
        private GameObject enemyRoot = null;
        [SerializeField]
        private GameObject charaRoot = null;
        private GameObject toUnity_Locator;
        private Transform myTransform;
        private Transform tTransform;
        private Camera mCamera;
        private Camera mainCamera;
        /// <summary>
        /// Saved near clip, far clip, field of view and local z position, which OnDisable restores.
        /// </summary>
        private Vector4 camAttr;
        private Animation mAnimation;
        private Transform enemyTransform;
        private Animation enemyAnimation;
        private float thisTime;
        private float animTime;
        private bool isMainCameraTracking;
        private bool isPause;
        private Vector3 basePosition = Vector3.zero;
        private bool isAfterDisabled = true;

        void LateUpdate()
        {
            // Pausing takes two frames: the first sets the clip speed to 0 and still updates the
            // camera, and later frames return early. Once the clip has stopped playing, a pause no
            // longer holds the camera.
            if (isPause && mAnimation.isPlaying)
            {
                if (mAnimation[clip.name].speed > 0.0f)
                {
                    mAnimation[clip.name].speed = 0.0f;
                }
                else
                {
                    return;
                }
            }
            
            // Elapsed time uses scaled delta time and keeps counting in tracking mode, but only
            // the locator branch ends playback.
            thisTime += Time.deltaTime;

            if (isMainCameraTracking)
            {
                mCamera.transform.position = mainCamera.transform.position;
                mCamera.transform.rotation = mainCamera.transform.rotation;
                mCamera.nearClipPlane = mainCamera.nearClipPlane;
                mCamera.farClipPlane = mainCamera.farClipPlane;
                mCamera.fieldOfView = mainCamera.fieldOfView;
            }
            else
            {
                // basePosition is a world-space offset added to the locator position. The copied
                // rotation is turned 180 degrees about Y.
                myTransform.position = tTransform.position + basePosition;
                myTransform.rotation = tTransform.rotation;
                myTransform.Rotate(0, 180, 0);

                mCamera.nearClipPlane = tTransform.localScale.x;
                mCamera.farClipPlane = tTransform.localScale.y;
                mCamera.fieldOfView = GetFieldOfViewSupportedAspectRatio(tTransform.localScale.z);

                if (animTime < thisTime)
                {
                    if (isAfterDisabled)
                    {
                        enabled = false;
                    }
                }
            }
            
        }
        private void Initialize()
        {
            toUnity_Locator = cameraAnimation.transform.GetChild(0).gameObject;
            myTransform = transform;
            tTransform = toUnity_Locator.transform;
            mCamera = gameObject.GetComponent<Camera>();

            //カメラを取得する
            mainCamera = BattleScene.UI.BattleCamera.MainCamera;

            if (enemyRoot != null)
            {
                enemyTransform = enemyRoot.transform;
            }

            // Settings are captured only while no Animation component is held, so a second Play
            // before OnDisable keeps the first values rather than those the animation has written.
            if (mAnimation == null)
            {
                camAttr.x = mCamera.nearClipPlane;
                camAttr.y = mCamera.farClipPlane;
                camAttr.z = mCamera.fieldOfView;
                camAttr.w = myTransform.localPosition.z;
            }
        }
        public bool Play(bool isAfterDisabled = true)
        {
            this.isAfterDisabled = isAfterDisabled;
            Initialize();

            // 再生処理
            mAnimation = cameraAnimation.GetComponent<Animation>();
            // コンポーネントがあったら削除しておく
            if (mAnimation != null)
            {
                DestroyImmediate(mAnimation);
            }
            // カメラロケータの再生
            mAnimation = cameraAnimation.AddComponent<Animation>();
            // アニメーションクリップは存在しなかった終了
            if (clip != null)
            {
                mAnimation.AddClip(clip, clip.name);
                mAnimation.Play(clip.name);
            }
            else
            {
                // Because OnDisable clears clip, a new clip must be assigned before each later
                // Play or it returns false here.
                return false;
            }

            // モデルロケータの再生
            if (enemyTransform != null)
            {
                // コンポーネントがあったら削除しておく
                enemyAnimation = enemyTransform.gameObject.GetComponent<Animation>();
                if (enemyAnimation != null)
                {
                    DestroyImmediate(enemyAnimation);
                }

                // アニメーションクリップがあったら再生
                if (enemyPosClip != null)
                {
                    enemyAnimation = enemyRoot.transform.gameObject.AddComponent<Animation>();
                    enemyAnimation.AddClip(enemyPosClip, enemyPosClip.name);
                    enemyAnimation.Play(enemyPosClip.name);
                }
            }

            thisTime = 0.0f;
            // clip is non-null at this point, so animTime is its length in seconds.
            animTime = clip.length;

            // Resets the viewport to cover the full screen.
            mCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

            enabled = true;

            return true;
        }
        public void Pause()
        {
            isPause = true;
        }

        public void Resume()
        {
            if (clip != null)
            {
                // Restores normal speed and clears the pause only when a clip is assigned.
                mAnimation[clip.name].speed = 1.0f;
                isPause = false;
            }
        }

        public void SetBasePosition(Vector3 position)
        {
            basePosition = position;
        }
        public void SetMainCameraTracking(bool isTracking)
        {
            isMainCameraTracking = isTracking;
        }
        void OnDisable()
        {
            // Undoes what LateUpdate wrote: the saved clip planes and field of view, and a local
            // position of (0, 0, saved z) with no rotation.
            mCamera.nearClipPlane = camAttr.x;
            mCamera.farClipPlane = camAttr.y;
            mCamera.fieldOfView = camAttr.z;

            myTransform.localPosition = new Vector3(0.0f, 0.0f, camAttr.w);
            myTransform.localEulerAngles = Vector3.zero;

            clip = null;
            if (mAnimation != null)
            {
                DestroyImmediate(mAnimation);
            }
            enemyPosClip = null;
            if (enemyAnimation != null)
            {
                DestroyImmediate(enemyAnimation);
            }
        }

        /// <summary>
        /// Converts a vertical field of view authored for the 1.7777778 width-to-height constant to
        /// the current screen. It widens the angle to a horizontal half angle with that constant,
        /// then narrows it back with this screen's height over width. Example: 60 degrees gives a
        /// half angle of about 45.7 degrees. On a screen whose height over width is 0.5625 the
        /// result is 60 again, and a taller ratio returns more.
        /// </summary>
        private float GetFieldOfViewSupportedAspectRatio(float fieldOfView)
        {
            // ハイビジョン対応
            float radiation = Mathf.Atan(1.7777778f * Mathf.Tan(fieldOfView / 2.0f * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
            float rad2 = Mathf.Atan(((float)Screen.height / (float)Screen.width) * Mathf.Tan(radiation * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
            return rad2 * 2.0f;
        }

        private void OnDestroy()
        {
            cameraAnimation = null;
            clip = null;
            enemyPosClip = null;
            enemyRoot = null;
            charaRoot = null;
            toUnity_Locator = null;
            myTransform = null;
            tTransform = null;
            mCamera = null;
            enemyTransform = null;
            mAnimation = null;
            enemyAnimation = null;
        }
    }
}
