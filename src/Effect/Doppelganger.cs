/*
 * Spawns a hidden copy of sourceObject under this object at Start. Once startTime seconds have
 * passed since enabling, it shows the copy, plays an Animator state from an offset, slides the
 * copy toward posOffset along a curve, and tints its own material copies with a gradient. In the
 * last convergenceTime seconds of the run, a second curve sets the position instead. Update does
 * all of this timed work until startTime plus the shortened motion time, then stops. OnDisable
 * rewinds the timer, hides the copy and arms a replay for the next enable; OnDestroy frees the
 * copy and its materials.
 */
using UnityEngine;

namespace Effect
{
    /// <summary>
    /// ドッペルゲンガーエフェクトクラス
    /// </summary>
    public class Doppelganger : MonoBehaviour
    {
        /// <summary>
        /// ドッペルゲンガーの元になるオブジェクト
        /// </summary>
        public GameObject sourceObject;

        /// <summary>
        /// エフェクト開始時間
        /// </summary>
        public float startTime;

        /// <summary>
        /// エフェクトのモーション再生時間
        /// </summary>
        public float motionTime;

        /// <summary>
        /// アニメーションを再生するトリガー名
        /// </summary>
        public string animatorTrigger;

        /// <summary>
        /// アニメーションカーブ検証用パラメータ
        /// </summary>
        public float animeTime = 1.0f;

        /// <summary>
        /// 複製元と複製先のオブジェクトの位置をずらす機能のパラメータ
        /// </summary>
        public Vector3 posOffset;

        /// <summary>
        /// Maps the elapsed fraction (seconds since startTime divided by animeTime) to how much of
        /// posOffset the copy is moved. The default rises linearly from no offset at 0 to the full
        /// offset at 1.
        /// </summary>
        public AnimationCurve posOffsetCurve = new AnimationCurve(
            new Keyframe(0.0f, 0.0f),
            new Keyframe(1.0f, 1.0f)
        );

        /// <summary>
        /// Seconds to skip into the motion. InitMember turns it into the Animator's starting
        /// normalized time and also takes it off the run length.
        /// </summary>
        public float motionOffsetTime;

        /// <summary>
        /// ドッペルゲンガーイベント終了時の元位置収束時間
        /// </summary>
        public float convergenceTime = 1.0f;

        /// <summary>
        /// ドッペルゲンガーイベント終了時の元位置収束時間のカーブ
        /// </summary>
        public AnimationCurve convergenceCurve = new AnimationCurve(
            new Keyframe(0.0f, 1.0f),
            new Keyframe(1.0f, 0.0f)
        );

        /// <summary>
        /// ドッペルゲンガーイベントで出現する複製
        /// </summary>
        [HideInInspector]
        public GameObject doppelgangerObject;

        /// <summary>
        /// メッシュのあるオブジェクト
        /// </summary>
        private GameObject meshObject;

        /// <summary>
        /// ドッペルゲンガーイベントのプレハブが持っているアニメ―ター
        /// </summary>
        private Animator animator;

        /// <summary>
        /// ドッペルゲンガーイベント色変更用グラディエント
        /// </summary>
        public Gradient color;

        /// <summary>
        /// 複製元のオブジェクトから情報を取り、複製を新規に作成したかどうか
        /// </summary>
        [HideInInspector]
        public bool startFlg;

        /// <summary>
        /// ドッペルゲンガーイベント位置情報
        /// </summary>
        private Vector3 pos;

        /// <summary>
        /// ドッペルゲンガーイベントの複製を新規に作成したかどうか
        /// </summary>
        private bool spawnFlg;

        /// <summary>
        /// ドッペルゲンガーイベント管理時間
        /// </summary>
        private float thisTime;

        /// <summary>
        /// パラメータ上限値
        /// アニメーションカーブ使用時上限が1になるので
        /// それ以上にしたい場合などに使用する
        /// </summary>
        private float animeTimeTemp;

        /// <summary>
        /// 保存してある時間
        /// </summary>
        private float motionTimeTemp;

        /// <summary>
        /// モーションオフセットタイム
        /// </summary>
        private float motionOffsetTimeTemp;

        /// <summary>
        /// ドッペルゲンガーイベント終了時の元位置収束時間時間保存用
        /// </summary>
        private float convergenceTimeTemp;

        /// <summary>
        /// マテリアル保存配列
        /// </summary>
        private System.Collections.Generic.List<Material> materials = new System.Collections.Generic.List<Material>();

        /// <summary>
        /// ドッペルゲンガーイベントを処理するかどうか
        /// </summary>
        private bool updateFlg = true;

        /// <summary>
        /// Starts true so the first show goes through the spawn branch. OnDisable clears it, so
        /// after re-enabling the existing copy is shown again and its animation replayed once
        /// startTime is reached.
        /// </summary>
        private bool reStartFlg = true;


        /// <summary>
        ///  メンバ初期化
        /// </summary>
        private void InitMember()
        {
            //設定した時間を保存
            animeTimeTemp = animeTime;
            motionTimeTemp = motionTime;

            convergenceTimeTemp = convergenceTime;


            // 0に指定されていたらアニメ―ションカーブ上限設計値に変更する
            if (Mathf.Approximately(animeTimeTemp, 0.0f))
            {
                // The 0.01 floor keeps the divisions by these times in this method and in Update
                // finite. Only values near zero are replaced, so negative settings pass through
                // unchanged.
                animeTimeTemp = 0.01f;
            }
            // 0に指定されていたらドッペルゲンガーイベント再生時間上限設計値に変更する
            if (Mathf.Approximately(motionTimeTemp, 0.0f))
            {
                motionTimeTemp = 0.01f;
            }
            // 0に指定されていたらドッペルゲンガーイベント終了時の元位置収束時間上限設計値に変更する
            if (Mathf.Approximately(convergenceTimeTemp, 0.0f))
            {
                convergenceTimeTemp = 0.01f;
            }

            // Fraction of the configured motion time at which the Animator starts, computed before
            // the subtraction below; motionTime 2 and motionOffsetTime 0.5 give 0.25.
            motionOffsetTimeTemp = (motionOffsetTime / motionTimeTemp);

            // This subtracts the offset in seconds, so with 2 and 0.5 the
            // run lasts 1.5 seconds after startTime.
            motionTimeTemp -= motionOffsetTime;


        }

        private void Start()
        {
            // Runs before the copy is made so the first Update already has the clamped times.
            InitMember();

            // If startFlg is already set, doppelgangerObject must have been assigned elsewhere,
            // because Update uses it without a null check.
            if (startFlg == false)
            {
                // The copy becomes a child of this object, so the later localPosition writes are
                // relative to it. Only rotation is zeroed here; the position stays wherever
                // Instantiate put it until Update first writes it.
                doppelgangerObject = Instantiate(sourceObject) as GameObject;

                //ドッペルゲンガーイベントのペアレントに指定
                doppelgangerObject.transform.parent = this.transform;
                doppelgangerObject.transform.localEulerAngles = Vector3.zero;
                // Kept hidden until startTime is reached.
                doppelgangerObject.SetActive(false);
            }
            startFlg = true;
        }



        private void Update()
        {
            if (updateFlg == false)
            {
                return;
            }

            // thisTime is zeroed only in OnDisable, so it counts seconds since the component was
            // last enabled.
            thisTime += Time.deltaTime;

            if (startTime <= thisTime)
            {
                // First show: the Animator lookup and the material copies happen once here and are
                // reused on every replay.
                if (spawnFlg == false)
                {
                    doppelgangerObject.SetActive(true);
                    // アニメーション再生
                    animator = doppelgangerObject.GetComponent<Animator>();
                    // AlwaysAnimate keeps the motion playing even while the copy is off screen.
                    animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    // Plays the state named by animatorTrigger on layer 0, starting at the
                    // fraction computed in InitMember.
                    animator.Play(animatorTrigger, 0, motionOffsetTimeTemp);


                    // ドッペルゲンガーオブジェクトのコンポーネントを取得
                    SkinnedMeshRenderer[] skinnedMeshRenderers = doppelgangerObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                    MeshRenderer[] meshRenderers = doppelgangerObject.GetComponentsInChildren<MeshRenderer>();
                    

                    // マテリアルのインスタンス化
                    foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
                    {
                        // Each renderer gets a copy made here. It is recorded in materials so the
                        // tint loop reaches it and OnDestroy frees it.
                        Material mat = Instantiate(skinnedMeshRenderer.material) as Material;
                        materials.Add(mat);
                        skinnedMeshRenderer.material = mat;
                        // Keeps skinned bounds updating while off screen, matching the
                        // AlwaysAnimate setting above.
                        skinnedMeshRenderer.updateWhenOffscreen = true;
                    }
                    foreach (MeshRenderer meshRenderer in meshRenderers)
                    {
                        Material mat = Instantiate(meshRenderer.material) as Material;
                        materials.Add(mat);
                        meshRenderer.material = mat;
                    }

                    spawnFlg = true;
                }
                else if(reStartFlg == false)
                {
                    // Replay after a disable: the Animator and the material copies from the first
                    // show are reused.
                    doppelgangerObject.SetActive(true);
                    // アニメーション再生
                    animator.Play(animatorTrigger, 0, motionOffsetTimeTemp);

                    reStartFlg = true;
                }

                // Progress is measured from startTime in units of animeTime. For example,
                // startTime 0.5, animeTime 2 and thisTime 1.5 give 0.5, and the default curve then
                // moves the copy half of posOffset. The same value picks the tint below.
                float percentage = (thisTime - startTime) / animeTimeTemp;

                pos = posOffset * posOffsetCurve.Evaluate(percentage);


                // thisTime counts from enable, so startTime is added. With startTime 0, motion 1.5
                // and convergence 1, convergence begins at 0.5.
                float convergenceStartTime = (startTime + motionTimeTemp - convergenceTimeTemp);
                // In the final convergenceTimeTemp seconds, the convergence curve replaces the
                // offset curve outright rather than blending with it. If convergenceTime is longer
                // than the shortened motion time, this applies from the first shown frame.
                if (convergenceStartTime <= thisTime)
                {
                    float thisConvergenceTime = (thisTime - convergenceStartTime);
                    // Runs from 0 to 1 across the convergence window. Start 0, motion 1.5,
                    // convergence 1 and thisTime 1.0 give 0.5, which the default curve maps to
                    // half of posOffset.
                    float percentage2         = thisConvergenceTime / convergenceTimeTemp;


                    pos = posOffset * convergenceCurve.Evaluate(percentage2);
                }

                doppelgangerObject.transform.localPosition = pos;

                foreach (Material mat in materials)
                {
                    // The tint follows the offset progress, not the convergence progress, so it
                    // keeps advancing through the convergence window.
                    mat.SetColor("_Color", color.Evaluate(percentage));
                }
            }

            // エフェクト再生時間を過ぎたら処理を止める
            if (startTime + motionTimeTemp <= thisTime)
            {
                // The last frame's position and tint stay applied. Nothing updates again until
                // OnDisable sets updateFlg back to true.
                updateFlg = false;
            }

        }


        private void OnDisable()
        {
            // Rewinds everything so the next enable replays from the start. Calling InitMember
            // here also picks up any changed inspector times.
            updateFlg = true;
            thisTime = 0.0f;
            InitMember();

            // Puts the copy at the start of the offset curve; with the default curve that is its
            // parent's origin.
            pos = posOffset * posOffsetCurve.Evaluate(0.0f);

            // The copy can be missing here when the component is disabled before its Start has
            // run.
            if (doppelgangerObject != null)
            {
                doppelgangerObject.transform.localPosition = pos;
            }

            foreach(Material mat in materials)
            {
                // Skips materials that have already been destroyed.
                if (mat == null) continue;
                mat.SetColor("_Color", color.Evaluate(0.0f));
            }


            if (doppelgangerObject != null)
            {
                doppelgangerObject.SetActive(false);
            }

            // Arms the replay branch in Update.
            reStartFlg = false;
        }


        private void OnDestroy()
        {
            // Frees the material copies this component made, then the copy object it holds, and
            // clears both references.
            foreach (Material mat in materials)
            {
                Destroy(mat);
            }
            Destroy(doppelgangerObject);

            materials.Clear();
            doppelgangerObject = null;

        }
    }
}
