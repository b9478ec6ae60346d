/*
 * Draws a two-vertex world-space line between two endpoint objects, re-reading their positions
 * every frame. Optionally, it animates color and width over animeTime and steps the texture offset
 * through a grid of tiles. Start validates inputs, registers with a parent ReuseManager in Kill
 * mode, finds or adds the LineRenderer, and gives it a private material copy. Update advances the
 * timers, applies the animations, then writes the endpoints. OnDisable rewinds the timers and
 * redraws the first state so a pooled object restarts cleanly, and OnDestroy frees the material
 * copy.
 */
using UnityEngine;

namespace Effect
{
    /// <summary>
    /// 2点間を線で繋ぐクラス
    /// </summary>
    public class LineConstraint : MonoBehaviour
    {
        /// <summary>
        /// Chooses what happens when the color animation passes its end: None holds the last state,
        /// Kill deactivates a pooled object or destroys it, and Loop restarts. It has no effect
        /// when colorAnimation is off.
        /// </summary>
        public enum Mode
        {
            None,
            Kill,
            Loop
        }

        /// <summary>
        /// マテリアルのプロパティ
        /// </summary>
        public Material material;

        /// <summary>
        /// 線の始点オブジェクト
        /// </summary>
        public GameObject stObject;

        /// <summary>
        /// 線の終点オブジェクト
        /// </summary>
        public GameObject edObject;

        /// <summary>
        /// 始点の太さ
        /// </summary>
        public float startWidth = 1.0f;

        /// <summary>
        /// 終点の太さ
        /// </summary>
        public float endWidth = 1.0f;

        /// <summary>
        /// カラーアニメーションを使用するかどうか
        /// </summary>
        [Header("ColorAnimation")]
        public bool colorAnimation;

        /// <summary>
        /// Working copy of colorAnimation. Mode None clears it to stop the animation, and OnDisable
        /// restores it from the inspector value.
        /// </summary>
        private bool colorAnimationTemp;

        /// <summary>
        /// アニメーション処理終了時処理列挙
        /// </summary>
        public Mode EndMode;

        /// <summary>
        /// カラーアニメーション時間
        /// </summary>
        public float animeTime = 1.0f;

        /// <summary>
        /// 始点の色設定用グラディエント
        /// </summary>
        public Gradient startColor;

        /// <summary>
        /// 終点の色設定用グラディエント
        /// </summary>
        public Gradient endColor;

        /// <summary>
        /// カーブ調整用の値
        /// 線の太さ変更時に使用する
        /// </summary>
        public AnimationCurve whidhAC = new AnimationCurve(
           new Keyframe(0.0f, 1.0f),
           new Keyframe(1.0f, 1.0f)
        );


        /// <summary>
        /// テクスチャ移動
        /// </summary>
        [Header("TextureAnimation")]
        public bool textureAnimation;

        /// <summary>
        /// 始点のTransform
        /// </summary>
        private Transform stTransform;

        /// <summary>
        /// 終点のTransform
        /// </summary>
        private Transform edTransform;

        /// <summary>
        /// LineRenderer
        /// </summary>
        private LineRenderer lineRenderer;

        /// <summary>
        /// 始点の位置
        /// </summary>
        private float x, y, z;

        /// <summary>
        /// カラーアニメーションタイム管理用
        /// </summary>
        private float colorAnimationTime;

        /// <summary>
        /// テクスチャアニメーション管理用
        /// </summary>
        private float textureAnimationTime;

        /// <summary>
        /// カーブ調整用
        /// </summary>
        private float graphTime;

        /// <summary>
        /// 生成したマテリアル
        /// </summary>
        private Material lineMaterial;

        /// <summary>
        /// マテリアルを生成したかどうか
        /// </summary>
        private bool materialFlg;


        /// <summary>
        /// テクスチャ移動関係変数
        /// </summary>

        /// <summary>UV</summary>
        public Vector2 uvPos = new Vector2(1, 1);

        /// <summary>UV毎の座標</summary>
        private Vector2 uvSize;

        /// <summary>フレーム数</summary>
        private int uvFrame;

        /// <summary>UVの座標の番号が入れてある</summary>
        private Vector2 uvIndex;

        /// <summary>テクスチャの移動操作パラメータ</summary>
        public float loopTime = 1.0f;

        /// <summary>テクスチャの移動操作パラメータ</summary>
        private Vector2 uvOffset = new Vector2(0, 0);


        /// <summary>
        /// Found among the parents in Start. When present, Kill only deactivates the object instead
        /// of destroying it.
        /// </summary>
        private ReuseManager reuseManager;

        private bool updateFlg = true;
			

        void Start()
        {
            //自分の上にオブジェクトプールがあるかどうか取得
            reuseManager = gameObject.GetComponentInParent<ReuseManager>();

            if (reuseManager != null)
            {
                //上にあった場合は禁則。EndModeがKillの状態だった場合、
                //リストに存在するかチェックして存在しなかったら追加する
                switch (EndMode)
                {
                    case Mode.Kill:
                        // The Contains check keeps the object in the list once even if another
                        // component has already added it.
                        if (!reuseManager.reuseObjects.Contains(gameObject))
                        {
                            reuseManager.reuseObjects.Add(gameObject);
                        }
                        break;

                    default:
                        break;
                }
            }

            // マテリアル・アタッチオブジェクトがなければ処理を止める
            if (material == null)
            {
                // Disabling here triggers OnDisable while lineRenderer is still null, so its guard
                // skips the redraw.
                this.enabled = false;
                return;
            }
            if (stObject == null || edObject == null)
            {
                this.enabled = false;
                return;
            }


            stTransform = stObject.transform;
            edTransform = edObject.transform;


            //LineRenderer取得
            lineRenderer = gameObject.GetComponent<LineRenderer>();

            // An existing LineRenderer is reused; one is added only when the object has none.
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }

            //マテリアル指定
            lineMaterial = Instantiate(material) as Material;
            // The copy keeps texture offset and scale changes off the shared material. materialFlg
            // tells OnDestroy that there is a copy to free.
            lineRenderer.material = lineMaterial;

            materialFlg = true;

            // テクスチャアニメーション時処理
            if (textureAnimation)
            {
                // uvPos is the tile count in columns and rows, and uvSize is one tile's size in
                // UV; uvPos (4, 2) gives (0.25, 0.5).
                uvSize = new Vector2(1.0f / uvPos.x, 1.0f / uvPos.y);

                lineMaterial.SetTextureScale("_MainTex", uvSize);
                lineMaterial.SetTextureOffset("_MainTex", uvOffset);
            }


            // World space lets the endpoint transforms' positions be written directly, regardless
            // of where this object sits.
            lineRenderer.useWorldSpace = true;

            lineRenderer.SetWidth(startWidth, endWidth);
            lineRenderer.SetColors(startColor.Evaluate(0.0f), endColor.Evaluate(0.0f));

            lineRenderer.SetVertexCount(2);

            // Both vertices start at the same point, so the line has no length until Update writes
            // the endpoints.
            lineRenderer.SetPosition(0, new Vector3(x, y, z));
            lineRenderer.SetPosition(1, new Vector3(x, y, z));


            // The working copy lets Mode None stop the animation without changing the inspector
            // setting.
            colorAnimationTemp = colorAnimation;
        }

        void Update()
        {
            if (updateFlg == false)
            {
                return;
            }

            if (colorAnimationTemp)
            {
                // 管理時間加算
                colorAnimationTime += Time.deltaTime;
                // Fraction of the animation elapsed; animeTime 2 after 1.5 seconds gives 0.75.
                graphTime = colorAnimationTime / animeTime;

                if (graphTime >= 1.0f)
                {
                    switch (EndMode)
                    {
                        case Mode.None:
                            // Holds the final state: graphTime is clamped to 1 and later frames
                            // skip the color block.
                            graphTime = 1.0f;
                            colorAnimationTemp = false;
                            break;

                        // Kill ends the effect. This frame's color and width writes still run
                        // after the deactivate or destroy request.
                        case Mode.Kill:

                            //アタッチされたオブジェクトにReuseManagerがある場合
                            if (reuseManager != null)
                            {
                                //リストから探すと遅いので自分に非アクティブ処理したほうがいいかも
                                gameObject.SetActive(false);
                            }
                            else
                            {
                                //エフェクトを削除する
                                Destroy(gameObject);
                            }

                            break;

                        case Mode.Loop:
                            // Only the timer resets, so this frame still uses the graphTime at or
                            // above 1; the next frame starts from the beginning.
                            colorAnimationTime = 0.0f;
                            break;
                    }
                }

                lineRenderer.SetColors(startColor.Evaluate(graphTime), endColor.Evaluate(graphTime));
                // Both widths are scaled by the same curve value, so a curve value of 1 keeps the
                // inspector widths.
                lineRenderer.SetWidth(startWidth * whidhAC.Evaluate(graphTime), endWidth * whidhAC.Evaluate(graphTime));
            }

            if (textureAnimation)
            {
                textureAnimationTime += Time.deltaTime;
                // The texture timer runs independently of the color animation and is not affected
                // by EndMode.
                TextureAnimation(textureAnimationTime);
            }



            // それぞれのオブジェクトがnullだったらスクリプトの処理停止
            if (stTransform == null || edTransform == null)
            {
                // If either endpoint object has been destroyed, the component stops updating
                // instead of drawing stale positions.
                this.enabled = false;
                return;
            }

            // それぞれのオブジェクトから位置情報をとってきて線を繋ぐ
            lineRenderer.SetPosition(0, stTransform.position);
            lineRenderer.SetPosition(1, edTransform.position);
        }

        /// <summary>
        /// テクスチャスクロール
        /// </summary>
        /// <param name="time"></param>
        private void TextureAnimation(float time)
        {
            // Picks a tile index from how far time is through loopTime. With uvPos (4, 2),
            // loopTime 1 and time 0.6, the index is (int)(8 × 0.6) = 4.
            uvFrame = (int)(uvPos.x * uvPos.y * (time % loopTime / loopTime));
            int tx = uvFrame % (int)uvPos.x;
            // Row index; continuing the example, tx = 4 % 4 = 0 and ty = 1, so the offset becomes
            // (0, 0.5).
            int ty = (int)(uvFrame / uvPos.x);

            uvOffset = new Vector2(uvSize.x * tx, uvSize.y * ty);

            lineMaterial.SetTextureOffset("_MainTex", uvOffset);
        }


        void OnDisable()
        {
            // Rewinds both timers and restores colorAnimation so a re-enabled object plays from
            // the start.
            colorAnimationTemp = colorAnimation;
            colorAnimationTime = 0.0f;
            textureAnimationTime = 0.0f;

            // それぞれのオブジェクトから位置情報をとってきて線を繋ぐ
            if (lineRenderer != null && stTransform != null && edTransform != null)
            {
                if (colorAnimationTemp)
                {
                    lineRenderer.SetColors(startColor.Evaluate(0.0f), endColor.Evaluate(0.0f));
                    lineRenderer.SetWidth(startWidth * whidhAC.Evaluate(0.0f), endWidth * whidhAC.Evaluate(0.0f));
                }
                if (textureAnimation)
                {
                    // Time 0 selects tile 0, resetting the texture offset to (0, 0).
                    TextureAnimation(0.0f);
                }
                lineRenderer.SetPosition(0, stTransform.position);
                lineRenderer.SetPosition(1, edTransform.position);
            }
        }



        void OnDestroy()
        {
            // Set only when Start made the copy, so an early-disabled component has nothing to
            // free.
            if (materialFlg)
            {
                Destroy(lineMaterial);
                lineMaterial = null;
            }
        }
    }
}
