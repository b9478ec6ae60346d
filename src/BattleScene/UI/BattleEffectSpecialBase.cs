/*
 * Plays a special-skill effect sequence: an optional cut-in, then the skill animation, a wait for
 * the effect's attack time, a white fade-out and teardown. Subclasses supply the content through
 * the OnPlaySpecialCutIn and OnPlaySpecialSkill hooks, and use the helpers to set up camera shake,
 * zoom, animation clips and the special camera. Completion runs through FadeOutComplete, which
 * notifies the context and calls Release. Release destroys the GameObject, and the completion
 * callback is invoked from OnDestroy afterwards. Skip, back key, auto mode and application resume
 * all reach the same completion path. The nested hit component pushes the target model out of
 * overlap with the source models each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Effect;

namespace BattleScene.UI {
    public class BattleEffectSpecialBase : MonoBehaviour {
        //エフェクトオブジェクトコントローラー
        protected EffectObjectController effObjCtrl = null;
        //スペシャルカメラルート
        [SerializeField]
        protected GameObject spCamRoot = null;
        //スペシャルカメラ中心
        [SerializeField]
        protected GameObject spCamCenter = null;
        //スペシャルカメラZ位置
        [SerializeField]
        protected GameObject spCamPosZ = null;
        //スペシャルカメラオフセット
        [SerializeField]
        private GameObject spCamOffset = null;
        //スペシャルカメラ主観
        [SerializeField]
        protected GameObject spCamMain = null;
        //背景ルート
        [SerializeField]
        protected GameObject bgRoot = null;
        //味方キャラクタールート
        [SerializeField]
        protected GameObject charaRoot = null;
        //敵キャラクタールート
        [SerializeField]
        protected GameObject enemyRoot = null;
        //キャンバス
        [SerializeField]
        private Canvas canvas = null;
        //カメラアニメーション
        [SerializeField]
        protected Effect.CameraAnimation cameraAnimation = null;
        //カットインルート
        protected GameObject prefabSpecialCutIn = null;

        //使用オブジェクト

        //自身
        protected List<BattleModelForEffect> sourceModel = new List<BattleModelForEffect>();
        //相手
        protected List<BattleModelForEffect> targetModel = new List<BattleModelForEffect>();
        //ヒットエフェクト
        protected List<EffectObjectController> spHitEffect = new List<EffectObjectController>();

        /// <summary>
        /// Per-frame collision resolver. After Setup it moves the target's view parent in local
        /// space so that the target's bone spheres stop overlapping the source models' bone
        /// spheres, and once contact ends it eases the target back to its local origin.
        /// </summary>
        protected class BattleEffectSpecialBaseHit : MonoBehaviour
        {
            /// <summary>
            /// One collision sphere: the bone whose world position is the centre, the model root
            /// used for the push direction, and an already scaled radius.
            /// </summary>
            private struct BattleEffectSpecialColModel
            {
                public GameObject BoneObject;
                public GameObject RootObject;
                public float Radius;
                
                public BattleEffectSpecialColModel(GameObject go,GameObject root,float radius)
                {
                    BoneObject = go;
                    RootObject = root;
                    Radius = radius;
                }
                
            }
            
            /// <summary>
            /// Bone name and unscaled radius used to look up a collision bone on a model.
            /// </summary>
            public class BattleEffectSpecialColParamater
            {
                public string Name = string.Empty;
                public float Radius = 0.0f;
                
                public BattleEffectSpecialColParamater(string name,float radius)
                {
                    Name = name;
                    Radius = radius;
                }
            }
            
            private BattleModelForEffect TargetModel = null;
            private Transform TargetTransform = null;
            private List<BattleEffectSpecialColModel> TargetObjectList = null;
            private List<BattleEffectSpecialColModel> SourceObjectList = null;
            
            /// <summary>
            /// Largest allowed offset of the target from its local origin, before Setup multiplies
            /// it by baseScale.
            /// </summary>
            readonly float MoveLimitDistParamater = 0.8f;
            /// <summary>
            /// Degrees. Once pushing has started, a new push whose direction differs from the
            /// current offset by this much or more is refused.
            /// </summary>
            readonly float MoveLimitAngleParamater = 10f;
            /// <summary>
            /// Fraction of the offset kept each frame while easing back after contact ends; for
            /// example an offset of 1.0 becomes 0.8, then 0.64.
            /// </summary>
            readonly float InterParamater = 0.8f;
            float MoveLimit = 0f;

            /// <summary>
            /// Set by the first hit and enables both the angle limit and the ease-back path. It is
            /// cleared when the offset decays to zero, so the first push of the next contact is not
            /// angle-limited.
            /// </summary>
            private bool EnableHit = false;
            
            
            [SerializeField]
            public  static readonly string CharacterHitRootNode = "Hips";
            [SerializeField]
            public static readonly List<BattleEffectSpecialColParamater> SourceColSParamaterList = new List<BattleEffectSpecialColParamater>()
            {
                new BattleEffectSpecialColParamater("Head",0.5f),
                new BattleEffectSpecialColParamater("Hips",0.5f),
                new BattleEffectSpecialColParamater("LeftHand",0.1f),
                new BattleEffectSpecialColParamater("RightHand",0.1f),
                new BattleEffectSpecialColParamater("LeftFoot",0.1f),
                new BattleEffectSpecialColParamater("RightFoot",0.1f),
            };
            
             public BattleEffectSpecialBaseHit()
             {
                 TargetModel = null;
                 TargetTransform = null;
                 TargetObjectList = new List<BattleEffectSpecialColModel>();
                 TargetObjectList.Clear();
                 SourceObjectList = new List<BattleEffectSpecialColModel>();
                 SourceObjectList.Clear();
                 // Gives MoveLimit its unscaled default until Setup scales it.
                 MoveLimit = MoveLimitDistParamater;
             }
             
            /// <summary>
            /// Builds sphere lists from the bones named in SourceColSParamaterList, leaving out any
            /// bone a model does not have. Target radii and MoveLimit are scaled by baseScale, but
            /// source radii are not. Example: a baseScale of 2 gives a target Head radius of 1.0, a
            /// source Head radius of 0.5 and a MoveLimit of 1.6. The lists are appended to, so a
            /// second Setup adds to the earlier entries.
            /// </summary>
            public void Setup(BattleModelForEffect target,float baseScale,List<BattleModelForEffect> sourceModelList)
            {
                if(target == null || sourceModelList == null)
                {
                    Debug.LogError("BattleEffectSpecialBaseHit setup input");
                    return;
                }
                if(target.viewObj == null || target.viewObj.transform.parent == null)
                {
                    Debug.LogError("Error BattleEffectSpecialBaseHit setup target");
                }
                TargetModel = target;
                // LateUpdate moves this parent of the view object, not the view object itself.
                TargetTransform = target.viewObj.gameObject.transform.parent;
                MoveLimit = MoveLimitDistParamater * baseScale;
                
                Action<List<BattleEffectSpecialColModel>,BattleModelForEffect,float> createColModel = (colList,battleModel,scale)=>
                {
                    if(colList == null || battleModel == null)
                    {
                        Debug.LogError("Error BattleEffectSpecialBaseHit setup createColModel input");
                        return;
                    }
                    App.View.CharacterEffectLocation locate = battleModel.viewObj.GetComponent<App.View.CharacterEffectLocation>();
                    if(locate == null)
                    {
                        Debug.LogError("Error BattleEffectSpecialBaseHit setup createColModel viewObj not has locate");
                        return;
                    }
                    GameObject rootObject = battleModel.viewObj.transform.parent.gameObject;
                    if(rootObject == null)
                    {
                        Debug.LogError("Error BattleEffectSpecialBaseHit setup createColModel createColModel hasNot CharacterHitRootNode");
                        return;
                    }
                    List<BattleEffectSpecialColParamater> sourceColList = SourceColSParamaterList;
                    for(int i = 0; i < sourceColList.Count ; ++i)
                    {
                        GameObject attachObject = locate.GetAttachObject(sourceColList[i].Name);
                        if(attachObject != null)
                        { 
                            BattleEffectSpecialColModel colModel = new BattleEffectSpecialColModel(attachObject,rootObject,sourceColList[i].Radius * scale);
                            colList.Add(colModel);
                        }
                    }
                };
                createColModel(TargetObjectList,target,baseScale);
                
                for(int i = 0; i < sourceModelList.Count ; ++i)
                {
                    createColModel(SourceObjectList,sourceModelList[i],1.0f);
                }
            }
            
            void Update()
            {
            }
            
            /// <summary>
            /// Runs after animation has posed the bones for the frame, so overlap is measured on
            /// the current pose.
            /// </summary>
            void LateUpdate()
            {
                if(TargetModel == null)
                {
                    Debug.LogError("Error BattleEffectSpecialBaseHit LateUpdate Do Not Setup");
                    return;
                }
                
                float dist = 0.0f;
                // Picks the sphere pair with the deepest overlap (sum of radii minus distance) and
                // pushes the target by that depth. Example: a target Head of radius 0.5 and a
                // source LeftHand of radius 0.1 that are 0.4 apart overlap by 0.2.
                Func<bool> hitTest = ()=>
                {
                    bool hit = false;
                    var targetCol = TargetObjectList[0];
                    var sourceCol = SourceObjectList[0];
                    
                    for(int t = 0 ;t < TargetObjectList.Count ; ++t)
                    {
                        var targetPos = TargetObjectList[t].BoneObject.transform.position;
                        for(int s = 0; s < SourceObjectList.Count ; ++s)
                        {
                            var soursePos = SourceObjectList[s].BoneObject.transform.position;
                            var currentDist = Vector3.Distance(targetPos,soursePos);
                            var hitDist = TargetObjectList[t].Radius + SourceObjectList[s].Radius;
                            if(currentDist <= hitDist)
                            {
                                if(!hit || dist < (hitDist - currentDist))
                                {
                                    dist = hitDist - currentDist;
                                    targetCol = TargetObjectList[t];
                                    sourceCol = SourceObjectList[s];
                                    hit = true;
                                }
                            }
                        }
                    }
                    
                    if(hit)
                    {
                        var targetRootPos = targetCol.RootObject.transform.position;
                        var sourceRootPos = sourceCol.RootObject.transform.position;
                        var pushVector = (targetRootPos - sourceRootPos);
                        pushVector.Normalize();
                        // The vertical part is dropped after normalizing, so the push never moves
                        // the target up or down. A push along a slanted line is therefore shorter
                        // than the overlap depth.
                        pushVector.y = 0.0f;
                        pushVector = pushVector * dist;
                        var matrix = new Matrix4x4();

                        matrix.SetTRS(Vector3.zero, TargetTransform.parent.rotation, Vector3.one);
                        // Rotates the world-space push into the parent's frame so that it can be
                        // added to localPosition.
                        pushVector = matrix.inverse.MultiplyPoint3x4(pushVector);
                        //その位置から、このオブジェクトのtransformのlocalPositionをpushVectorの分プラスさせる
                        pushVector += TargetTransform.localPosition;
                        //移動機能制限
                        var move = pushVector.magnitude;
                        // The limit applies to the resulting offset from the local origin, not to
                        // this frame's step. For example, with a MoveLimit of 0.8 an offset of
                        // length 1.0 is scaled down to 0.8.
                        if(move > MoveLimit)
                        {
                            pushVector = pushVector * (MoveLimit / move);
                        }
                                       
                        if(EnableHit)
                        {
                            //入射角による移動制限
                            var pushVectorXZ = pushVector - TargetTransform.localPosition;
                            pushVectorXZ.y = 0.0f;
                            if(pushVectorXZ.magnitude >= float.Epsilon)
                            {
                                // Compares the horizontal direction of the new step with the
                                // direction of the current offset. A step that turns by
                                // MoveLimitAngleParamater or more keeps the current position.
                                var angle = Vector3.Angle(pushVectorXZ,TargetTransform.localPosition);
                                    
                                if(Mathf.Abs(angle) >= MoveLimitAngleParamater)
                                {
                                    pushVector = TargetTransform.localPosition;
                                }
                            }
                        }

                        TargetTransform.localPosition = pushVector;
                    }
                    return hit;
                };
                // With no hit but an existing offset, the test is rerun from the origin. If the
                // target would still overlap there, it keeps its old offset; otherwise the offset
                // shrinks by InterParamater each frame.
                if(hitTest())
                {
                    EnableHit = true;
                }
                else if(EnableHit)
                {
                    var orgPosition = TargetTransform.localPosition;
                    TargetTransform.localPosition = Vector3.zero;
                    if(hitTest())
                    {
                        // Also discards any push that the origin test itself applied to
                        // localPosition.
                        TargetTransform.localPosition = orgPosition;
                    }
                    else
                    {
                        orgPosition = orgPosition * InterParamater;
                        if(orgPosition.magnitude < float.Epsilon)
                        {
                            EnableHit = false;
                            orgPosition = Vector3.zero;
                        }
                        TargetTransform.localPosition = orgPosition;
                    }
                }
            }
        }
        
        //回転
        protected static readonly Vector3 RightRot = new Vector3(0, 90f, 0);
        protected static readonly Vector3 LeftRot = new Vector3(0, -90f, 0);
        protected static readonly Vector3 UniquRot = new Vector3(0, 180f, 0);

        //個別設定
        protected const float nearOffset = 1.838f;
        protected const float farOffset = 4.5950003f;
        protected static readonly Vector3 BgRarePos = new Vector3(0, 0, 0);

        //状態
        protected Logic.IBattleSpecialSkillContext Context { get; private set; }

        //CutIn後のホワイトフェードアウト時間
        private const float WhiteFadeTime = 0.324f;

        //リクエストにより破棄
        private bool isRequestDestroy = false;
        //キャラクター、ターゲットの設定
        public virtual void SetSourceCharacter(long unitId, bool isLeader) {}
        public virtual void SetTargetCharacter(long unitId,float scale) {}

        //カットイン状態
        private bool bActiveCutin = false;
        
        //カットイン開始 
        private Action<EffectObjectController> OnComplete = null;
        /// <summary>
        /// Stores the completion callback and the context first, because every later step,
        /// including OnDestroy, reads them. The cut-in plays only when the context skips neither
        /// the cut-in nor everything.
        /// </summary>
        public void Play(Logic.IBattleSpecialSkillContext context, Action<EffectObjectController> action)
        {
            OnComplete = action;
            Context = context;
            context.NotifyEffectStarted();
            if (!Context.IsSkipCutIn && !Context.IsSkipAll)
            {
                PlaySpecialCutIn();
            }
            else
            {
                PlaySpecialSkill();
            }
        }
        //カットインの再生
        private void PlaySpecialCutIn()
        {
            // The canvas stays hidden during the cut-in and is shown again by PlaySpecialSkill.
            canvas.gameObject.SetActive(false);
            // While this flag is set, OnClickBackKey and OnApplicationPause ignore input. It is
            // cleared when the cut-in's continuation runs or when no cut-in was started.
            bActiveCutin = true;
            // The hook receives a continuation to call when the cut-in ends. A return value of
            // false means no cut-in was started, so the skill plays at once.
            if (!OnPlaySpecialCutIn(()=>
            {
                PlaySpecialSkill();
                bActiveCutin = false;
            }))
            {
                 PlaySpecialSkill();
                 bActiveCutin = false;
            }
        }

        //スペシャルオブジェクトのアニメ再生
        private void PlaySpecialSkill()
        {
            canvas.worldCamera = SceneManager.Instance.UiCamera;
            canvas.gameObject.SetActive(true);
            // If the hook reports nothing to play, completion happens immediately. Otherwise
            // completion is scheduled from the effect's attack time, and in auto mode a skip is
            // requested through the auto-mode manager.
            if (OnPlaySpecialSkill())
            {
                WaitForSpecialSkillCompleted(effObjCtrl.GetSpAttackTime());
                if (Logic.BattleAutoModeManager.Instance.IsEnabled())
                {
                    Logic.BattleAutoModeManager.Instance.RequestAction(this, OnClickSkipButton);
                }
            }
            else
            {
                FadeOutComplete();
            }
        }

        //オブジェクトの時間待ち
        private void WaitForSpecialSkillCompleted(float waitTime)
        {
            // Waits for the attack time minus the white fade, so the fade ends at the attack time:
            // an attack time of 3.0 seconds gives 2.676 seconds of waiting and a 0.324 second
            // fade. Both callbacks check Context again because a skip may already have completed
            // the effect, and OnDestroy clears Context.
            Logic.BattleManager.NonStopTimeWaitCoroutine(() =>
            {
                if (Context != null && !Context.IsSkipAll)
                {
                    Context.FadeOut(WhiteFadeTime, () =>
                    {
                        if (Context != null && !Context.IsSkipAll)
                        {
                            FadeOutComplete();
                        }
                    });
                }
            }, waitTime - WhiteFadeTime);
        }
        
        //CameraShake
        protected void SetCameraShake()
        {
            // Adds one CameraShake component to the special camera for each shake entry; nothing
            // is added when the controller returns null.
            List<CaneraShakeProperty> cList = effObjCtrl.GetCameraShakeProperty();
            if(cList == null)
                return;
            
            foreach (CaneraShakeProperty c in cList)
            {
                CameraShake shake = spCamMain.AddComponent<CameraShake>();
                shake.obj = spCamMain;
                shake.startTime = c.time;
                shake.animeTime = c.duration;
                shake.strength = c.animationCurve;
            }
        }

        //CameraZoom
        protected void SetCameraZoom()
        {
             List<CaneraZoomProperty> zList = effObjCtrl.GetCameraZoomProperty();
             if(zList == null)
                 return;
 
             Vector3 charaPos = this.gameObject.transform.position;
             foreach (CaneraZoomProperty z in zList)
             {
                 // Adds one RiderCameraMove per zoom entry to the offset object, aimed at the
                 // entry's position shifted by this effect's world position.
                 RiderCameraMove rMove = spCamOffset.AddComponent<RiderCameraMove>();
                 Vector3 pos = new Vector3(z.pos.x + charaPos.x, z.pos.y + charaPos.y, z.pos.z + charaPos.z);
                 rMove.targetPos = pos;
                 rMove.startTime = z.time;
                 rMove.animeTime = z.duration;
                 rMove.animationCurve = z.animationCurve;
             }
        }

        //カメラ用アニメーションクリップとモデルのアニメーションをセット
        protected void SetAnimationClip()
        {
            // A clip is assigned only when its id is non-null. The enemy clip is stored on the
            // camera's CameraAnimation as its enemy position clip.
            App.BattleLoadedAssets loadedAssets = Logic.BattleResourceManager.Instance.GetLoadedAssets();
             //カメラ
             Effect.CameraAnimation cameraClips = spCamMain.GetComponent<Effect.CameraAnimation>();
             string cameraAnimeId = effObjCtrl.GetCameraAnimationClipId();
             if (cameraAnimeId != null)
             {
                 AnimationClip cameraAnimation = loadedAssets.GetAnimationClip(cameraAnimeId);
                 cameraClips.clip = cameraAnimation;
             }
             //エネミー
             string enemyAnimeId = effObjCtrl.GetEnemyAnimationClipId();
             if (enemyAnimeId != null)
             {
                 AnimationClip enemyAnimation =loadedAssets.GetAnimationClip(enemyAnimeId);
                 cameraClips.enemyPosClip = enemyAnimation;
             }
        }

        //FadeOut完了
        private void FadeOutComplete()
        {
            if (Context != null)
            {
                Context.NotifyEffectCompleted();
            }
            // Release only requests destruction; the completion callback runs later, in OnDestroy.
            Release();
        }

        //スキップ押下
        public void OnClickSkipButton()
        {
            if (Context.IsSkipAll)
            {
                return;
            }
            
            // A skip stops the effect's sound, tells the context, and then takes the same
            // completion path as a finished fade, without waiting for the attack time.
            if(effObjCtrl != null)
            {
                effObjCtrl.StopSound();
            }
            
            Context.SkipEffect();
            FadeOutComplete();
        }

        //バックボタン
        public void OnClickBackKey()
        {
            // The back key is ignored during the cut-in; otherwise the context handles it first
            // and then the effect is skipped.
            if(bActiveCutin)
            {
                return;
            }
            Context.OnClickBackKey();
            OnClickSkipButton();
        }

        //アプリケーションレジュームイベント
        void OnApplicationPause(bool bPause)
        {
            // Pausing does nothing. Resuming while not in the cut-in resumes the context and then
            // skips the rest of the effect.
            if(bActiveCutin)
            {
                return;
            }

            if(bPause)
            {
            }
            else
            {
                Context.Resume();
                OnClickSkipButton();
            }
        }

        //破棄
        private void Release()
        {
            // Unity's Destroy takes effect after the current update loop, so isRequestDestroy is
            // already true when OnDestroy runs and marks this as a requested teardown.
            Destroy(this.gameObject);
            isRequestDestroy = true;
                    
            // Models and hit effects are destroyed and released here; OnDestroy only clears the
            // lists.
            foreach (BattleModelForEffect model in sourceModel)
            {
                model.Destroy();
            }
            sourceModel.Clear();
                    
            foreach (BattleModelForEffect model in targetModel)
            {
                model.Destroy();
            }
            targetModel.Clear();
                    
            if (effObjCtrl != null)
            {
                effObjCtrl.Release();
            }

            foreach (var effect in spHitEffect)
            {
                effect.Release();
            }
            spHitEffect.Clear();
        }

        //スペシャルカメラの設定
        protected void SetSpCamera()
        {
            // Converts the camera's field of view for the screen's aspect, makes this camera the
            // main 3D camera and hides the normal battle camera. UnsetSpCamera, called from
            // OnDestroy, reverses this.
            var camera = spCamMain.GetComponent<Camera>();
            camera.fieldOfView = GetFieldOfViewSupportedAspectRatio(camera.fieldOfView);
            BattleScene.Logic.BattleManager.SetMain3DCamera(camera);
            BattleCamera.MainCamera.gameObject.SetActive(false);
        }

        //スペシャルカメラの復元
        private void UnsetSpCamera()
        {
            if (BattleCamera.MainCamera != null && BattleCamera.MainCamera.gameObject != null)
            {
                BattleCamera.MainCamera.gameObject.SetActive(true);
            }
            Logic.BattleManager.SetMain3DCamera(null);
        }

        protected void OnDestroy()
        {
            // Withdraws any auto-mode skip request made in PlaySpecialSkill for this effect.
            if (Logic.BattleAutoModeManager.CachedInstance != null)
            {
                Logic.BattleAutoModeManager.CachedInstance.CancelAction(this);
            }

            if(sourceModel != null)
            {
                sourceModel.Clear();
                sourceModel = null;
            }
            if(targetModel != null)
            {
                targetModel.Clear();
                targetModel = null;
            }
            if(spHitEffect != null)
            {
                spHitEffect.Clear();
                spHitEffect = null;
            }
            
            UnsetSpCamera();
            
            // Only a requested teardown invokes the completion callback. On a final context the
            // call is deferred one frame, and the controller is captured first because the field
            // is set to null below, before the deferred call runs.
            if (isRequestDestroy)
            {
                //Contextによるしょり
                if (Context.IsFinal)
                {
                    EffectObjectController eff = effObjCtrl;
                    Logic.BattleManager.FrameWaitCoroutine(() =>
                    {
                        if (OnComplete != null)
                        {
                            OnComplete(eff);
                        }
                        effObjCtrl = null;
                        OnComplete = null;
                    },1);
                } 
                else
                {
                    if (OnComplete != null)
                    {
                        OnComplete(effObjCtrl);
                    }
                    OnComplete = null;
                    effObjCtrl = null;
                }
            }

            effObjCtrl = null;
            spCamRoot = null;
            spCamCenter = null;
            spCamPosZ = null;
            spCamOffset = null;
            spCamMain = null;
            bgRoot = null;
            charaRoot = null;
            enemyRoot = null;
            canvas = null;
            prefabSpecialCutIn = null;
            cameraAnimation = null;
            
            Context = null;
        }
        
        /// <summary>
        /// Keeps the horizontal view of a field of view authored for a 16:9 screen. It turns the
        /// vertical angle into half a horizontal angle using 16/9, then back into a vertical angle
        /// using the real height/width. Example: 60 degrees stays 60 on 1920x1080 and becomes about
        /// 75 on 1024x768.
        /// </summary>
        protected float GetFieldOfViewSupportedAspectRatio(float fieldOfView){
            float horizontalFov = Mathf.Atan(1.7777778f * Mathf.Tan(fieldOfView / 2 * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
            float newFov = Mathf.Atan(Screen.height / (float)Screen.width * Mathf.Tan(horizontalFov * Mathf.Deg2Rad)) * Mathf.Rad2Deg * 2;
            return newFov;
        }

        //オーバーライド
        protected virtual bool OnPlaySpecialCutIn(Action callback) 
        {
            // By default no cut-in starts, so PlaySpecialCutIn goes straight to the skill.
            return false;
        }

        protected virtual bool OnPlaySpecialSkill()
        {
            // By default there is nothing to play, so PlaySpecialSkill completes the effect
            // immediately.
            return false;
        }
    }
}
