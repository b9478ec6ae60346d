/*
 * Scrolls the main texture of one material copy shared by the target MeshRenderers, driving the U
 * and V offsets from two curves over animeTime after a start delay. Start checks the material and
 * its texture, makes the copy and assigns it as sharedMaterial on each target. Update counts time
 * and waits out the delay. It then computes the fraction and lets AnimeEndMode wrap or clamp it
 * before UpdateUVOffset writes the offset. OnDisable resets the timer and the stop flag, and
 * OnDestroy frees the copy.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Effect
{
    /// <summary>
    /// シェーダーUV値パラメータクラス
    /// </summary>
    public class MaterialUVAnime : MonoBehaviour
    {
        /// <summary>
        /// None holds the final offset, and Loop starts the curves over.
        /// </summary>
        public enum Mode
        {
            None,
            Loop
        }
        /// <summary>
        /// エフェクト開始時間
        /// </summary>
        public float startTime;

        /// <summary>
        /// UVパラメータ変更用マテリアルのプロパティ 
        /// </summary>
        public Material material;

        /// <summary>
        /// 終了処理
        /// </summary>
        public Mode EndMode;


        /// <summary>
        /// マテリアルを使用するオブジェクト
        /// </summary>
        [FormerlySerializedAs("gameObject")]
        public GameObject[] targetObjects;

        /// <summary>
        /// マテリアルのインスタンス
        /// </summary>
        private Material material_temp;

        /// <summary>
        /// メッシュレンダラー
        /// </summary>
        private MeshRenderer mr;

        /// <summary>
        /// UVパラメータの指定
        /// </summary>
        public float animeTime = 1.0f;

        /// <summary>
        /// UVの位置取得用
        /// </summary>
        private Vector2 offset;

        /// <summary>
        /// UV動き指定(X座標)
        /// </summary>
        public AnimationCurve U = new AnimationCurve(
            new Keyframe(0.0f, 1.0f),
            new Keyframe(1.0f, 1.0f)
        );

        /// <summary>
        /// UV動き指定(Y座標)
        /// </summary>
        public AnimationCurve V = new AnimationCurve(
            new Keyframe(0.0f, 1.0f),
            new Keyframe(1.0f, 1.0f)
        );


        /// <summary>
        /// 管理時間
        /// </summary>
        private float thisTime;

        /// <summary>
        /// グラフ作成時のデータ格納変数
        /// </summary>
        private float graphTime;

        /// <summary>
        /// 中断時間
        /// </summary>
        private float delayTime;

        /// <summary>
        /// 処理を止めるかどうか
        /// </summary>
        private bool endFlg;
 
        void Start()
        {
            //マテリアルのテクスチャがnullだったら処理を止める
            if (material == null)
            {
                this.enabled = false;
                return;
            }
            // A material with no _MainTex has nothing to scroll, so the component stops.
            if (material.GetTexture("_MainTex") == null)
            {
                this.enabled = false;
                return;
            }

            //中断時間取得
            delayTime = startTime;

            // マテリアルのインスタンス化
            material_temp = Instantiate(material) as Material;



            //指定したオブジェクトのレンダラーに
            //生成したマテリアルを送る
            foreach (GameObject gameObject in targetObjects)
            {
                // Missing targets and objects without a MeshRenderer are skipped; the others all
                // share one copy, so they scroll in step.
                if (gameObject == null) continue;

                mr = gameObject.GetComponent<MeshRenderer>();

                if (mr == null) continue;

                //レンダラーのマテリアルプロパティ設定
                mr.sharedMaterial = material_temp;
            }
           

        }

        void Update()
        {
            //静止フラグがたっていた場合処理を戻す
            if (endFlg == true)
            {
                return;
            }

            // スタート時間計算
            thisTime += Time.deltaTime;

            // 開始時間に満たない場合処理を戻す
            if (thisTime < delayTime)
            {
                // Delay phase: nothing is written until startTime has passed.
                return;
            }

            //経過時間計算
            graphTime = (thisTime - delayTime) / animeTime;

            //table算出時間過ぎていたらmodeによって処理を行う
            if (1.0f < graphTime)
            {
                // Called once graphTime exceeds 1, before the offset is written, so this frame's
                // offset uses the wrapped or clamped value.
                AnimeEndMode();
            }

            //UVオフセットを更新する
            UpdateUVOffset();
        }

        /// <summary>
        /// UVオフセットの位置の更新処理
        /// </summary>
        private void UpdateUVOffset()
        {
            //UVの位置取得
            offset.x = U.Evaluate(graphTime);
            // Each curve's value is used directly as the offset, with no scaling; the default flat
            // curves hold both offsets at 1.
            offset.y = V.Evaluate(graphTime);

            //マテリアルプロパティのUV位置を更新する
            material_temp.SetTextureOffset("_MainTex", offset);
        }
       
        /// <summary>
        /// モードによって終了時の処理を行う
        /// </summary>
        private void AnimeEndMode()
        {
            switch (EndMode)
            {
                case Mode.Loop:
                    // Clearing delayTime makes every later pass start immediately, without the
                    // start delay.
                    thisTime = 0.0f;
                    delayTime = 0.0f;
                    // Keeps the overshoot for this frame; graphTime 1.05 becomes 0.05.
                    graphTime -= 1.0f;
                    break;

                case Mode.None:
                    graphTime = 1.0f;
                    // Update returns early from the next frame on, leaving the offset for
                    // graphTime 1 applied.
                    endFlg = true;
                    break;

            }
        }

        /// <summary>
        /// 無効にするとき
        /// 間隔処理やフラグなどの初期化処理
        /// </summary>
        private void OnDisable()
        {
            // Re-enabling restarts the timing and clears the stop flag so the animation can run
            // again.
            thisTime = 0.0f;
            endFlg = false;
        }

        void OnDestroy()
        {
            // The copy is null when Start stopped early, so only a real copy is destroyed.
            if (material_temp != null)
            {
                Destroy(material_temp);
                material_temp = null;
            }

        }


    }
}
