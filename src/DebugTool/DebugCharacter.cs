/*
 * Loads a character model by unit id for a debug viewer and drives its animator through an
 * AnimationController. CharaGenerate starts the download coroutine. On success the model is
 * instantiated, parented and posed, then given an AnimationController and a drag-rotation handler
 * on the parent, and OnLoadSuccess receives it; on failure the message is forwarded to
 * OnLoadFailure. SetAnimation must be called only after a successful load, because it uses the
 * controller that the load creates. Update then times one-shot animations and invokes OnReload
 * when a special, pose or defeat clip finishes.
 */
using App.Core;
using Resource;
using System;
using UnityEngine;

namespace DebugTool
{
    public class DebugCharacter : MonoBehaviour
    {
        /// <summary>
        /// Values are used as indexes into AnimationName, so both lists must keep the same order
        /// and length.
        /// </summary>
        enum AnimationType
        {
            Idle,      // 待機
            Move,      // 走る
            StepBack,      // 後退
            Attack1,   // 攻撃1
            Attack2,   // 攻撃2
            Attack3,   // 攻撃3
            Special,   // 必殺
            Damage,    // ダメージ
            Critical,  // クリティカルダメージ
            Defense,   // 防御
            Pose,      // 精霊神ポーズ
            Defeat,      // 死んだ
        }

        /// <summary>
        /// Animator trigger names. Each name plus boolPostfix is also an animator bool.
        /// </summary>
        private static string[] AnimationName = 
        {
            "idling" ,
            "move" ,
            "stepBack" ,       // 後退
            "attack_1" ,
            "attack_2" ,
            "attack_3" ,
            "specialAttack" ,
            "damage" ,
            "criticalDamage" ,
            "defence" ,
            "pose",
            "defeat"
        };

        private const int AttackAnimeMax = 3;

        private float            defaultPosY  = -2.5f;
        private float            defaultPosZ;
        private float            rotY      = 150.0f;
        private float            animSpeed   = 1.0f;
        /// <summary>
        /// Clip length in seconds. It stays zero until IsAnimationEnd reads it from the playing
        /// state.
        /// </summary>
        private float            animationLength;
        /// <summary>
        /// Seconds since the current one-shot animation was set, compared against animationLength
        /// in IsAnimationEnd.
        /// </summary>
        private float            animationElapsedTime;

        private UIRider3DModel_YAxisRotateEventHandler rotateEventHandler;

        private GameObject        viewObj;
        private GameObject        parentObj;
        private GameObject        shadowObj;

        private int                animationCode;
        private long            unitID;
        private AnimationController    animationController;
        
        private const string boolPostfix = "_bool";

        /// <summary>
        /// アニメーション終了時に呼ばれるコールバック
        /// </summary>
        public Action OnReload { get; set; }

        public delegate void LoadSuccess(GameObject obj);
        public delegate void LoadFailure(string message);
        public delegate void Reload();

        /// <summary>
        /// キャラロードに成功時に呼ばれるコールバック
        /// </summary>
        public Action<GameObject> OnLoadSuccess { get; set; }
        /// <summary>
        /// キャラロードに失敗時に呼ばれるコールバック
        /// </summary>
        public Action<string> OnLoadFailure { get; set; }

        void OnDestroy()
        {
            if (null != viewObj)
            {
                Destroy(viewObj);
                viewObj = null;
            }

            if (null != rotateEventHandler)
            {
                Destroy(rotateEventHandler);
                rotateEventHandler = null;
            }
        }

        public void CharaGenerate(long resourceUnitId, GameObject parentObj)
        {
            // Once a model exists, further calls are ignored.
            if (null != viewObj) return;

            this.parentObj = parentObj;
            this.unitID = resourceUnitId;

            App.Core.Coroutine.BeginCoroutine(
                new CharacterDownloadService().GetModel(resourceUnitId, LoadSuccessCallback, LoadFailureCallback, true),
                null);
        }


        /// <summary>
        /// 回転イベント追加
        /// </summary>
        void AddEvent(GameObject inputTarget, GameObject outoutTarget)
        {
            if ( null == rotateEventHandler)
            {
                rotateEventHandler = inputTarget.AddComponent<UIRider3DModel_YAxisRotateEventHandler>();
            }

            rotateEventHandler.SetOutputTarget(outoutTarget);
        }

        /// <summary>
        /// アニメーションセット
        /// </summary>
        public void SetAnimation(int animationCode)
        {
            // Codes outside 0..11 are ignored, and the current animation is left as it is.
            if (animationCode < 0 || animationCode >= AnimationName.Length)
            {
                return;
            }

            // Clears every state bool and the move speed first, so only the newly chosen bool is
            // true afterwards.
            PrepareAnimationState();

            this.animationCode = animationCode;
            // Idle and Move are driven by the speed float and the move bool. Every other code
            // fires its trigger and sets its own bool.
            if (animationCode == (int)AnimationType.Idle) {
                SetMoveAnime(false);
            } else if(animationCode == (int)AnimationType.Move) {
                SetMoveAnime(true);
            } else {
                animationController.SetTrigger(AnimationName[animationCode]);
                animationController.SetBool(AnimationName[animationCode] + boolPostfix, true);
            }
            // Zeroing the length makes IsAnimationEnd measure the new clip again. Example:
            // SetAnimation(6) fires specialAttack and sets specialAttack_bool.
            animationLength         = 0.0f;
            animationElapsedTime    = 0.0f;
        }

        /// <summary>
        /// サイズセット
        /// </summary>
        public void SetScale(Vector3 size)
        {
            if (null == viewObj) return;

            viewObj.transform.localScale = size;
        }

        /// <summary>
        /// ロード成功時のコールバック
        /// </summary>
        private void LoadSuccessCallback(GameObject originModel)
        {
            var position = new Vector3();
            var rotation = new Quaternion();
            rotation.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            
            // The final yaw comes from rotY (150) further down, not from this rotation.
            this.viewObj = GameObject.Instantiate(originModel, position, rotation) as GameObject;

            if (null == this.viewObj)
            {
                Debug.LogError("Get model failed : " + unitID);
            }

            Renderer[] ar = this.viewObj.GetComponentsInChildren<Renderer>();
            if (0 < ar.Length)
            {
                // Only the first renderer found gets the ink shader.
                ar[0].material.shader = Shader.Find("Rider/Ink_Shader");
            }

            if (null != this.parentObj)
            {
                this.viewObj.transform.SetParent(parentObj.transform);
            }

            // Sets the world position after parenting, so the model lands at y -2.5 and z
            // defaultPosZ wherever the parent is.
            this.viewObj.transform.position = new Vector3(0.0f, defaultPosY, defaultPosZ);
            this.viewObj.transform.rotation = Quaternion.Euler(0.0f, rotY, 0.0f);

            this.animationController = this.viewObj.GetComponent<AnimationController>();
            // Play speed is set only when the controller is added here, not when the model already
            // carries one.
            if (null == this.animationController)
            {
                this.animationController = this.viewObj.AddComponent<AnimationController>();
                this.animationController.SetPlaySpeed(animSpeed);
            }

            // The drag handler goes on the parent object and rotates the instantiated model.
            AddEvent(parentObj, viewObj);

            if (OnLoadSuccess != null)
            {
                OnLoadSuccess(viewObj);
            }
        }

        /// <summary>
        /// ロード失敗時のコールバック
        /// </summary>
        private void LoadFailureCallback(string error)
        {
            if (OnLoadFailure != null)
            {
                OnLoadFailure(error);
            }
        }

        /// <summary>
        /// ステート初期化
        /// </summary>
        private void PrepareAnimationState()
        {
            // Resets speed and the move bool, then turns off each postfixed bool, idling_bool
            // included.
            SetMoveAnime(false);

            foreach (string anim in AnimationName)
            {
                animationController.SetBool(anim + boolPostfix, false);
            }
        }

        /// <summary>
        /// 待機・歩く
        /// </summary>
        private void SetMoveAnime(bool onoff)
        {
            // A speed of 1 or 0 selects moving or idle in the animator.
            animationController.SetFloat("speed", onoff ? 1f : 0f);
            animationController.SetBool(AnimationName[(int)AnimationType.Move] + boolPostfix, onoff);
        }

        /// <summary>
        /// アニメーションの終了判定
        /// </summary>
        //     per は1なら1回再生時が終了条件、2なら2回再生時に終了条件…
        private bool IsAnimationEnd(float per = 1.0f)
        {
            // A zero length means the clip is not measured yet. The length is read only once the
            // controller reports the named state playing, and the method returns false on that
            // frame. Example: with per 1, a 2-second clip ends once 2 seconds have elapsed; per 2
            // would need 4.
            if (Mathf.Approximately(animationLength, 0.0f))
            {
                if (animationController.IsPlayAnim(AnimationName[animationCode]))
                {
                    animationLength = animationController.GetAnimationLength();
                }

                return false;
            }

            if (animationLength * per <= animationElapsedTime)
            {
                return true;
            }

            return false;
        }

        void Update()
        {
            // Idle and Move loop in the animator, so they are never timed.
            if (animationCode == (int)AnimationType.Idle || animationCode == (int)AnimationType.Move)
            {
                return;
            }

            // ループ指定しときゃいいんだけど、千個くらい置くから無理❤
            if (IsAnimationEnd())
            {
                // Only Special, Defeat and Pose report the end through OnReload. Attack, damage,
                // critical, defense and step-back clips finish with no callback.
                switch (animationCode)
                {
                case (int)AnimationType.Special:
                case (int)AnimationType.Defeat:
                case (int)AnimationType.Pose:
                    if (OnReload != null) OnReload();
                    break;
                default:
                    break;
                }
            }
            else
            {
                // Elapsed time grows only while the clip has not ended.
                this.animationElapsedTime += Time.deltaTime;
            }
        }
    }
} // namespace DebugTool
