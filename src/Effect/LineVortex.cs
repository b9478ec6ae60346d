/*
 * Builds a conical spiral once in Start as a local-space LineRenderer polyline. After that, it
 * animates the line's colors and widths over animeTime and deactivates its object when that time
 * is up. Any parent ReuseManager gets the object registered. OnDisable rewinds the timer, so a
 * re-enabled object replays the color animation on the same vertices, since Start builds them only
 * once.
 */
using UnityEngine;

namespace Effect
{
    /// <summary>
    /// 渦巻き状の線を描画するクラス
    /// </summary>
    public class LineVortex : MonoBehaviour
    {
        /// <summary>
        /// マテリアルのプロパティ
        /// </summary>
        public Material material;


        /// <summary>
        /// ライン
        /// </summary>
        public int segment = 10;

        /// <summary>
        /// うずの横幅
        /// </summary>
        public float vortexWidth = 1.0f;

        /// <summary>
        /// うずの縦幅
        /// </summary>
        public float vortexHeight = 1.0f;

        /// <summary>
        /// うずをいくつ生成するか
        /// </summary>
        public float loop = 1.0f;

        /// <summary>
        /// 始点の太さ
        /// </summary>
        public float startWidth = 1.0f;

        /// <summary>
        /// 終点の太さ
        /// </summary>
        public float endWidth = 1.0f;


        [Header("ColorAnimation")]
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
        private float thisTime;

        /// <summary>
        /// カーブ調整用
        /// </summary>
        private float graphTime;



        void Start()
        {
            //自分の上にオブジェクトプールがあるかどうか取得
            ReuseManager reuseManager = gameObject.GetComponentInParent<ReuseManager>();

            if (reuseManager != null)
            {

                // Registers regardless of mode, skipping the add when the object is already
                // listed.
                if (!reuseManager.reuseObjects.Contains(gameObject))
                {
                    reuseManager.reuseObjects.Add(gameObject);
                }

            }

            //LineRenderer取得
            lineRenderer = gameObject.GetComponent<LineRenderer>();

            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }

            //マテリアル指定
            lineRenderer.material = material;


            // Local space makes the spiral move, rotate and scale with this object's transform.
            lineRenderer.useWorldSpace = false;

            lineRenderer.SetWidth(startWidth, endWidth);
            lineRenderer.SetColors(startColor.Evaluate(0.0f), endColor.Evaluate(0.0f));

            // One more vertex than the loop's segment steps. The loop below runs i from 0 to
            // segment + 1, so the last point lies one step past vortexWidth.
            lineRenderer.SetVertexCount(segment + 2);


            float radius = 4.0f * Mathf.Atan(1.0f); // pi

            for (int i = 0; i <= segment + 1; i++)
            {
                // The radius grows linearly with i; with segment 10 and width 1, vertex 5 is at
                // 0.5 and the last vertex is at 1.1.
                float r = (float)i / (float)segment * vortexWidth;

                // segment steps make loop full turns; with segment 10 and loop 1, vertex 5 is at
                // angle π, halfway around.
                float theta = radius / (float)segment * (float)i * 2.0f * loop;
                x = Mathf.Cos(theta) * r;
                z = Mathf.Sin(theta) * r;

                // The height rises in proportion to the radius, which makes the spiral a cone
                // rather than a flat swirl.
                y = vortexHeight * r;

                lineRenderer.SetPosition(i, new Vector3(x, y, z));
            }
        }

        void Update()
        {
            thisTime += Time.deltaTime;
            // graphTime is not clamped, but the deactivation below ends the effect in the frame it
            // reaches 1.
            graphTime = thisTime / animeTime;

            lineRenderer.SetColors(startColor.Evaluate(graphTime), endColor.Evaluate(graphTime));
            lineRenderer.SetWidth(startWidth * whidhAC.Evaluate(graphTime), endWidth * whidhAC.Evaluate(graphTime));

            //エフェクト時間になったら非アクティブにする
            if (thisTime >= animeTime)
            {
                // Deactivation triggers OnDisable, which resets the timer for the next activation.
                gameObject.SetActive(false);
            }


        }


        void OnDisable()
        {
            thisTime = 0.0f;
            graphTime = 0.0f;
        }
    }
}
