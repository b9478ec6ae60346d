/*
 * Plays a staged transformation effect on a rider model and its card. Enhanced must run first: it
 * clones the rider prefab under riderModel, replaces every renderer material with a copy using the
 * erosion shader, and builds the card material from a texture. Each LateUpdate then advances a
 * timer. After delay it shows baseCompo and baseCamera, drives _Height on all materials from the
 * emblem's height, pulses their alpha white along a half sine, and then shows resultCompo. Once
 * baseCompo is gone, as after a skip, it plays the final sound and 1.5 s later fires
 * OnEndAnimation once. OnDestroy restores the background material and destroys the materials it
 * created.
 */
using Effect;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Direction
{
    /// <summary>
    /// 進化分岐演出
    /// </summary>
    public class DliverEnhancedBranchPlayer : MonoBehaviour
    {
        // スキップ中になると対象の演出では True になる
        // スキップ中は一部初期化しない演出あるためスキップの状態をプログラムで保持しておく
        public bool skip;

        // ゴースト部
        [SerializeField]
        private GameObject riderModel;

        // ゴーストカードのメッシュ
        // ゴーストスタンプカードとは別のメッシュになってるのでMeshRenderer取得用
        [SerializeField]
        private MeshRenderer cardModelMeshRenderer;

        /// <summary>
        /// Its world Y sets the erosion height each frame. When it is null, the erosion step is
        /// skipped.
        /// </summary>
        [SerializeField]
        private Transform emblem;

        // 浸食効果用のシェーダー
        [SerializeField]
        private Shader inkShaderDisappearingHeight;

        // ゴーストカードマテリアル用シェーダー
        [SerializeField]
        private Shader rideCardShader;

        // シーン開始時点のマテリアル
        [SerializeField]
        [Space(20)]
        private Material bgMaterial;

        // Flashの見栄えから大体4F後から再生する必要がある
        // Alphaの初動は0.033秒なので0.033 + 0.066f(4F) = だいたい0.1秒
        [SerializeField]
        [Space(20)]
        private float delay;

        // 発光開始
        [SerializeField]
        private float whiteStartTime;
        // 発光の長さ
        [SerializeField]
        private float whiteChangeTime;

        /// <summary>
        /// Main effect group. While it exists the timed stages run. Once it is gone (Unity null),
        /// LateUpdate switches to the result and end branch.
        /// </summary>
        [SerializeField]
        private GameObject baseCompo;

        /// <summary>
        /// Shown after the white pulse finishes, or every frame once baseCompo is gone.
        /// </summary>
        [SerializeField]
        private GameObject resultCompo;

        [Header("Camera")]
        // カメラ
        [SerializeField]
        private Transform CameraTransform;

        // カメラ
        [SerializeField]
        private GameObject baseCamera;

        // カメラエフェクト用 FX位置
        [SerializeField]
        private GameObject cameraFxPos;

        /// <summary>
        /// While skipping, the camera Constraint targets this, and cameraFxPos is reparented under
        /// it.
        /// </summary>
        [SerializeField]
        private GameObject fixCamera;


        [Header("Skip")]
        // スキップ用のフラッシュ
        [SerializeField]
        private GameObject flashObj1;

        // スキップ用のフラッシュ
        [SerializeField]
        private GameObject flashObj2;

        /// <summary>
        /// Called at most once: CheckEndAnimation invokes it after isEndAnimation is set, then
        /// clears it.
        /// </summary>
        public Action OnEndAnimation;
        protected bool isEndAnimation;

        /// <summary>
        /// Ensures the final sound and the delayed SetEndAnimation are scheduled only once.
        /// </summary>
        private bool directionEndFlg;

        /// <summary>
        /// メッシュ関係
        /// </summary>
        private SkinnedMeshRenderer skinnedMeshRenderer;
        /// <summary>
        /// Index-aligned with riderMaterial: riderMaterial[0] belongs to skinnedMeshRenderer, and
        /// riderMaterial[i] belongs to meshRenderer[i - 1].
        /// </summary>
        private List<MeshRenderer> meshRenderer = new List<MeshRenderer>();
        private List<Material> riderMaterial = new List<Material>();

        // 輪郭線
        private float outLine;
        // 輪郭線
        private Color outLineColor;

        // カードを浸食する高さ
        private float disappearingHeight;

        private Material riderCardMaterial;

        /// <summary>
        /// Set once the white pulse has returned to zero. From then on, resultCompo is enabled
        /// every frame.
        /// </summary>
        private bool whiteFlg;

        /// <summary>
        /// Seconds accumulated only while baseCompo exists. Every stage timing is compared against
        /// this value.
        /// </summary>
        private float thisTime;

        // 緑のカードのSE用フラグ
        private bool isGreenCardDrop;

        // 緑の光が昇るSE用フラグ
        private bool isGreenLightMoving;

        /// <summary>
        /// Hides the effect groups so nothing shows before delay has elapsed.
        /// </summary>
        void Awake()
        {
            // 初期化するGameObject
            this.baseCompo.SetActive(false);
            this.resultCompo.SetActive(false);
            this.baseCamera.SetActive(false);
            this.bgMaterial.SetVector("_Center", new Vector4(this.CameraTransform.position.x, this.CameraTransform.position.y, this.CameraTransform.position.z, 0));
        }

        void Start()
        {
        }

        void LateUpdate()
        {
            // Runs on every frame while skip stays true, not just the first.
            if (skip)
            {
                // スキップ中はカメラ固定
                Constraint constraint = this.CameraTransform.GetComponent<Constraint>();
                constraint.targetObj = this.fixCamera;
                constraint.targetCangeUpdate = true;
                // スキップ中は追従するカメラエフェクトを固定camの位置に移動
                Vector3 localPosition = this.cameraFxPos.transform.localPosition;
                Vector3 localEulerAngles = this.cameraFxPos.transform.localEulerAngles;
                this.cameraFxPos.transform.parent = this.fixCamera.transform;
                this.cameraFxPos.transform.localPosition = localPosition;
                this.cameraFxPos.transform.localEulerAngles = localEulerAngles;

                UnityEngine.Object.Destroy(this.baseCompo);
                // Destroy takes effect at the end of the frame. On later frames flashObj1 compares
                // equal to null, so the StartTime reset happens only on the first skip frame.
                if (this.flashObj1 != null)
                {
                    UnityEngine.Object.Destroy(this.flashObj1);
                    this.flashObj2.GetComponent<MeshAnime>().StartTime = 0;
                }
            }

            // カメラ関係
            this.bgMaterial.SetVector("_Center", new Vector4(this.CameraTransform.position.x, this.CameraTransform.position.y, this.CameraTransform.position.z, 0));

            // 演出
            if (this.baseCompo != null)
            {
                // Time does not advance once baseCompo is gone, so the stage checks below freeze.
                this.thisTime += Time.deltaTime;
                // 開始遅延
                if (this.thisTime >= this.delay)
                {
                    // 緑のカードと緑の光が出現！
                    if (!this.isGreenCardDrop)
                    {
                        // The flag keeps the sound to one play, even though this branch runs every
                        // frame after delay.
                        this.isGreenCardDrop = true;
                        Singleton<SoundManager>.Instance.PlaySE("j_kakusei_MA_se1");
                    }

                    this.baseCompo.SetActive(true);
                    this.baseCamera.SetActive(true);

                    // ゴーストカードを浸食するエフェクト
                    if (this.emblem != null)
                    {
                        this.disappearingHeight = this.emblem.position.y;
                        // 浸食の限界を設定
                        if (this.disappearingHeight < 0.2f)
                        {
                            // Below 0.2, the height is pushed down by its shortfall, giving 2y −
                            // 0.2. For example, y = 0.1 gives 0.0, and y = −0.3 gives −0.8.
                            this.disappearingHeight -= 1 * (0.2f - this.disappearingHeight);
                        }

                        // ゴーストを浸食させる
                        foreach (var r in riderMaterial)
                        {
                            r.SetFloat("_Height", this.disappearingHeight);
                        }

                        // ゴーストカードを浸食させる
                        this.riderCardMaterial.SetFloat("_Height", this.disappearingHeight);
                    }

                    // ガンガンホワイトな光が出てくる用
                    if (!this.whiteFlg)
                    {
                        // ガンガンホワイトな光が出てくる用
                        if (this.thisTime > (this.whiteStartTime + this.delay) && this.baseCompo != null)
                        {
                            float passage = this.thisTime - (this.whiteStartTime + this.delay);
                            // passage / whiteChangeTime maps onto 0–180 degrees. With
                            // whiteChangeTime = 1, passage 0.5 gives sin 90° = 1, and passage 1.2
                            // gives sin 216° < 0.
                            float returnVal = Mathf.Sin(180f * (passage / this.whiteChangeTime) * Mathf.Deg2Rad);
                            // Negative values past the half period are clamped to 0. This lets the
                            // zero check below end the pulse.
                            returnVal = returnVal < 0f ? 0f : returnVal;

                            // ガンガンホワイトな光が出てくる用
                            foreach (var r in riderMaterial)
                            {
                                r.SetColor("_Color", new Color(1, 1, 1, returnVal));
                            }

                            // 白い光が出終わったら…
                            if (Mathf.Approximately(returnVal, 0f))
                            {
                                // The pulse will not restart. From the next frame on, the else
                                // branch shows resultCompo.
                                this.whiteFlg = true;
                            }
                        }
                    }
                    else
                    {
                        // 白い光が終わったら最後の演出
                        this.resultCompo.SetActive(true);
                    }
                }

                // 動き出す光をならす
                if (thisTime >= this.whiteStartTime - whiteChangeTime)
                {
                    if (!isGreenLightMoving)
                    {
                        isGreenLightMoving = true;
                        Singleton<SoundManager>.Instance.PlaySE("j_kakusei_MA_se2");
                    }
                }
            }
            else
            {
                // Reached once baseCompo is gone, whether through the skip branch's Destroy or
                // otherwise.
                this.resultCompo.SetActive(true);

                if (!this.directionEndFlg)
                {
                    this.directionEndFlg = true;
                    Singleton<SoundManager>.Instance.PlaySE("j_kakusei_MA_se3");

                    // リザルト表示後1.5秒後に終了
                    this.Invoke(nameof(SetEndAnimation), 1.5f);
                }
            }

            // Checked every frame, so a callback registered after the flag is set still fires
            // once.
            CheckEndAnimation();
        }

        /// <summary>
        /// Clears both lists and rebuilds them from a fresh instance of riderPrefabObj, pairing it
        /// with a new card material built from riderCard.
        /// </summary>
        public void Enhanced(GameObject riderPrefabObj, Texture2D riderCard)
        {
            this.riderMaterial.Clear();
            this.meshRenderer.Clear();

            {
                // ゴーストカード
                // 配置
                // 同じマテリアルを使うと全てのゴーストカードが浸食されるので同じマテリアルを使っていない事を確認する
                this.riderCardMaterial = new Material(rideCardShader);
                this.riderCardMaterial.SetTexture("_MainTex", riderCard);
                this.cardModelMeshRenderer.material = this.riderCardMaterial;

                // ゴースト
                // 配置
                GameObject obj = UnityEngine.Object.Instantiate(riderPrefabObj);
                obj.transform.SetParent(this.riderModel.transform);

                // ローカルごとリセット
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localEulerAngles = Vector3.zero;

                // The prefab must contain the child path geo_Gp/bodyGeo. Otherwise Find returns
                // null and .gameObject throws.
                GameObject bodyObj = obj.transform.Find("geo_Gp/bodyGeo").gameObject;

                // メッシュ
                this.skinnedMeshRenderer = bodyObj.GetComponent<SkinnedMeshRenderer>();

                // マテリアル
                this.riderMaterial.Add(this.skinnedMeshRenderer.sharedMaterial);

                // GameObjectを生成して、リソース内のメッシュとマテリアルをプログラム上で適用するのが厳しいので
                // 各パーツmeshRendererが取得できるように
                this.SerchChildMeshRenderer(obj.transform);

                // マテリアル変換
                for (int i = 0; i < this.riderMaterial.Count; i++)
                {
                    if (i == 0)
                    {
                        this.skinnedMeshRenderer.sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(this.riderMaterial[i]);
                        this.riderMaterial[i] = this.skinnedMeshRenderer.sharedMaterial;
                    }
                    else
                    {
                        this.meshRenderer[i - 1].sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(this.riderMaterial[i]);
                        this.riderMaterial[i] = this.meshRenderer[i - 1].sharedMaterial;
                    }
                }
            }
        }

        // マテリアル変換
        private Material ChangeMaterial_inkShaderDisappearingHeight(Material material)
        {
            Texture2D tex = material.GetTexture("_Color_Texture") as Texture2D;
            float outLine = material.GetFloat("_OutLine");
            Color outLineColor = material.GetColor("_OutLine_Color");
            Color Color = material.GetColor("_Color");

            // 浸食
            material = new Material(inkShaderDisappearingHeight);

            material.SetTexture("_Color_Texture", tex);
            material.SetFloat("_OutLine", outLine);
            material.SetColor("_OutLine_Color", outLineColor);
            material.SetColor("_Color", Color);

            // _Height stays at −1 until LateUpdate writes the emblem-derived value.
            material.SetFloat("_Height", -1f);

            return material;
        }

        // 子の対象にmeshrendererがあるか調べる
        private void SerchChildMeshRenderer(Transform transform)
        {

            foreach (Transform obj in transform)
            {
                MeshRenderer compo = obj.GetComponent<MeshRenderer>();
                if (compo != null)
                {
                    this.meshRenderer.Add(compo);
                    this.riderMaterial.Add(compo.sharedMaterial);
                }

                this.SerchChildMeshRenderer(obj);
            }
        }

        /// <summary>
        /// Reached only through the Invoke by name in LateUpdate's end branch.
        /// </summary>
        protected void SetEndAnimation()
        {
            this.isEndAnimation = true;
        }

        public bool IsEndAnimation()
        {
            return this.isEndAnimation;
        }

        /// <summary>
        /// Requires both a registered callback and the end flag. Clearing the delegate afterwards
        /// prevents a second call on later frames.
        /// </summary>
        protected void CheckEndAnimation()
        {
            // Actionが登録されていて、
            // isEndAnimationに値が入っているか判定
            if ((this.OnEndAnimation != null) && this.IsEndAnimation())
            {
                // 対象オブジェクトが代入されているActionを実行
                this.OnEndAnimation();

                //Actionのデリゲート情報を削除
                this.OnEndAnimation = null;
            }
        }

        // マテリアルを初期状態に戻す
        // 戻しておかないとアプリを再起動するまで編集されたままになる
        public void ResetMaterial()
        {
            // bgMaterial is a shared asset, so _Center is set back to zero here.
            this.bgMaterial.SetVector("_Center", new Vector4(0, 0, 0, 0));
        }

        void OnDestroy()
        {
            // Restores the background first. It then destroys only the materials this component
            // created, in Enhanced and ChangeMaterial_inkShaderDisappearingHeight.
            ResetMaterial();

            // マテリアル削除
            for (int i = 0; i < this.riderMaterial.Count; i++)
            {
                // Entries are nulled after destruction, so a repeated pass skips them.
                if (this.riderMaterial[i] != null)
                {
                    Destroy(this.riderMaterial[i]);
                    this.riderMaterial[i] = null;
                }
            }

            // ゴーストカードマテリアル削除
            if (this.riderCardMaterial != null)
            {
                Destroy(this.riderCardMaterial);
                this.riderCardMaterial = null;
            }
        }
    }
}
