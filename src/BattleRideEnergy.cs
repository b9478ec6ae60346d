/*
 * Plays a particle effect that rises from a battle character and then flies to the summon button's
 * screen position. SetData must run first: it picks one of three materials by the summon points
 * given, sizes the particles to that texture, works out a start delay and registers with the
 * battle time controller. Play then runs one coroutine that waits, plays the appear phase, plays
 * the absorb phase and finally calls Remove, which destroys the object. While this runs,
 * LateUpdate keeps the appearing particles over the character and hides all particles while the
 * footer is hidden, and OnSpeedChanged pauses or resumes the particle system when game time stops
 * or restarts.
 */
using System.Collections;
using System.Collections.Generic;
using BattleScene.Logic;
using BattleScene.UI;
using UnityEngine;

/// <summary>
/// 召喚ゲージのギフトのエフェクト.
/// </summary>
public class BattleRideEnergy : MonoBehaviour, IBattleGameTimeScalable
{
    /// <summary>
    /// Phase of the playback; LateUpdate only acts on PlayAppear, and Remove resets it to Stop.
    /// </summary>
    private enum State
    {
        Stop,
        PlayAppear,
        PlayAbsorb,
    }

    /// <summary>
    /// The integer value of each member is used as an index into moveToCurves, so that list needs
    /// an entry at index 0 for Normal and at index 1 for EaseOut.
    /// </summary>
    private enum MoveToCurveType
    {
        Normal,
        EaseOut,
    }

    /// <summary>パーティクルの出現時のワールド座標からのズレ.</summary>
    private static readonly Vector3 AppearVariation = new Vector3(0, 0.7f, 0);

    /// <summary>パーティクルの色 表示用.</summary>
    private static readonly Color Visible = new Color(1f, 1f, 1f, 1f);

    /// <summary>パーティクルの色 非表示用.</summary>
    private static readonly Color Hide = new Color(1f, 1f, 1f, 0f);

    /// <summary>パーティクルの数の最大.</summary>
    private const int ParticleCountMax = 50;

    /// <summary>パーティクルが移動する際の変数値.</summary>
    private const float AbsorbVariation = 20f;

    /// <summary>実際のパーティクル.</summary>
    [SerializeField]
    private ParticleSystem myParticleSystem;

    /// <summary>マテリアル、何個か取得.</summary>
    [SerializeField]
    private List<Material> materials;

    /// <summary>移動する際のアニメーションカーブ、何個か取得.</summary>
    [SerializeField]
    private List<AnimationCurve> moveToCurves;

    /// <summary>
    /// Renderer of myParticleSystem, fetched in SetData so the chosen material can be assigned to
    /// it.
    /// </summary>
    private ParticleSystemRenderer particleRenderer;

    /// <summary>
    /// Reusable buffer for GetParticles and SetParticles; with 50 slots, LateUpdate and
    /// SetVisibility adjust at most 50 live particles per call.
    /// </summary>
    private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ParticleCountMax];

    /// <summary>
    /// Camera of the UI layer, used to turn screen positions back into UI world positions.
    /// </summary>
    private Camera uiCamera;

    /// <summary>
    /// The character's position in the battle scene's 3D world, projected again every time it is
    /// needed because the battle camera can move.
    /// </summary>
    private Vector3 startWorld3DPos;

    private BattleGameTimeController timeController;

    /// <summary>
    /// Seconds, measured in game-speed time, to wait before the appear phase starts.
    /// </summary>
    private float delayTime;

    /// <summary>
    /// Last applied visibility; it starts true, so the first SetVisibility(true) does nothing and
    /// only a change of the footer state touches the particles.
    /// </summary>
    private bool isVisible = true;

    /// <summary>
    /// Set by SetData and cleared by Remove; Play and LateUpdate do nothing while it is false.
    /// </summary>
    private bool isInitilized;

    private State state = State.Stop;

    /// <summary>
    /// コンポーネント付けた時に常に発生するので、折を見て初期化する.
    /// </summary>
    /// <param name="startPos">出現位置.</param>
    /// <param name="summonPoint">今回獲得する召喚ポイント.</param>
    /// <param name="timeToGetRideEnergy">ライドエナジーが取得できるまでの時間.</param>
    public void SetData(Vector3 startPos, int summonPoint, float timeToGetRideEnergy)
    {
        // SetDataの動作を一回のみに
        if (this.isInitilized)
        {
            return;
        }

        this.uiCamera = Singleton<SceneManager>.Instance.UiCamera;

        this.startWorld3DPos = startPos;

        // Compares the summon points with two thresholds: below the middle one uses materials[0],
        // below the large one materials[1], otherwise materials[2]; with thresholds 10 and 30, for
        // example, 25 points picks materials[1].
        Material material;

        // どっちのマテリアルか
        if (summonPoint < Singleton<BattleUserState>.Instance.Constant.RideEnergyThresholdMiddle)
        {
            material = this.materials[0];
        }
        else if (summonPoint < Singleton<BattleUserState>.Instance.Constant.RideEnergyThresholdLarge)
        {
            material = this.materials[1];
        }
        else
        {
            material = this.materials[2];
        }

        this.particleRenderer = this.myParticleSystem.GetComponent<ParticleSystemRenderer>();
        this.particleRenderer.material = material;
        // Divides the texture width by the canvas's reference pixels per unit, so a 64-pixel-wide
        // texture at 100 pixels per unit gives a start size of 0.64.
        this.myParticleSystem.startSize = material.mainTexture.width / Singleton<SceneManager>.Instance.GetCanvasRoot(CanvasLabel.PackageMain).scaler.referencePixelsPerUnit;

        // Reserves two particle-system durations, one for each of the appear and absorb phases,
        // out of the time allowed; 3 seconds with a 1-second duration gives a 1-second delay, and
        // anything under 2 seconds is clamped to no delay.
        this.delayTime = Mathf.Max(0, timeToGetRideEnergy - (this.myParticleSystem.duration * 2));

        // ゲーム速度変更の為の調整
        this.timeController = Singleton<BattleGameTimeController>.Instance;
        // Registering makes the controller call OnSpeedChanged; Remove or OnDestroy unregisters
        // again.
        this.timeController.AddScalableTarget(this);

        this.isInitilized = true;
    }

    /// <summary>
    /// 外部から再生.
    /// </summary>
    public void Play()
    {
        // 未初期設定情報で動かないようにする
        if (!this.isInitilized)
        {
            return;
        }

        this.StartCoroutine(this.PlayInternal());
    }

    private IEnumerator PlayInternal()
    {
        // 一旦出現待機
        var waitForSec = new BattleGameTimeController.BattleWaitForSecond(this.delayTime, BattleGameTimeController.BattleWaitForSecond.Type.GameSpeed);
        // A game-speed wait, so the delay follows the battle's current speed.
        yield return waitForSec;

        // Each phase is awaited in turn, so absorb starts only after the appear particles have all
        // stopped.
        yield return this.StartCoroutine(this.PlayRideEnergyAppear());
        yield return this.StartCoroutine(this.PlayRideEnergyAbsorb());

        // Remove stops every coroutine and destroys this object, so nothing runs after it.
        this.Remove();
    }

    /// <summary>
    /// 出現演出.
    /// </summary>
    /// <returns>コルーチン用IEnumerator.</returns>
    private IEnumerator PlayRideEnergyAppear()
    {
        // Switching to PlayAppear makes LateUpdate start pinning the particles to the character.
        this.state = State.PlayAppear;

        // 戦闘中のキャラクターのヘッド位置にエフェクトを移動
        Vector3 startScreenPos = BattleCamera.MainCamera.WorldToScreenPoint(this.startWorld3DPos);
        // Projects the character's 3D position through the battle camera to the screen, then back
        // out through the UI camera, so the effect sits over the character on the UI layer.
        Vector3 startWorldUiPos = this.uiCamera.ScreenToWorldPoint(startScreenPos);

        this.gameObject.transform.position = startWorldUiPos;

        // The target is the point 0.7 units above the character, projected the same way; the
        // difference is the upward drift that MoveTo applies over half the particle duration on
        // the Normal curve, while the wait below lasts until every particle has stopped.
        Vector3 targetScreenPos = BattleCamera.MainCamera.WorldToScreenPoint(this.startWorld3DPos + AppearVariation);
        Vector3 targetWorldUiPos = this.uiCamera.ScreenToWorldPoint(targetScreenPos);

        // 移動距離
        Vector3 variation = targetWorldUiPos - startWorldUiPos;

        // 再生
        this.myParticleSystem.Play();

        // パーティクルを移動
        this.StartCoroutine(this.MoveTo(this.gameObject, variation, this.myParticleSystem.duration / 2f, MoveToCurveType.Normal));

        // 終わるまで待機
        yield return new WaitUntil(() =>
        {
            // Paused particles do not count as stopped, so this wait also holds while game time is
            // stopped.
            bool isStopped = true;
            return this.myParticleSystem.isStopped == isStopped;
        });
    }

    /// <summary>
    /// 吸収演出.
    /// </summary>
    /// <returns>コルーチン用IEnumerator.</returns>
    private IEnumerator PlayRideEnergyAbsorb()
    {
        this.state = State.PlayAbsorb;

        // スタート地点
        Vector3 startScreenPos = BattleCamera.MainCamera.WorldToScreenPoint(this.startWorld3DPos);
        // Only used for the direction of flight, which ends at the summon button.
        Vector3 startWorldUiPos = this.uiCamera.ScreenToWorldPoint(startScreenPos);

        Vector3 summonButtonScreenPos = Singleton<BattleUIManager>.Instance.FooterModule.GetSummonButtonPos();
        Vector3 summonButtonWorldUiPos = this.uiCamera.ScreenToWorldPoint(summonButtonScreenPos);

        // 召喚ボタンに向かっていくベクトル
        Vector3 toSummonButtonVector = (summonButtonWorldUiPos - startWorldUiPos).normalized;

        // 出現横ズレを修正しながら吸われる
        Vector3 toSummonButtonMoveVariation = toSummonButtonVector * AbsorbVariation;

        // Starts 20 units back along the normalized direction from the button and then moves
        // forward by the same vector, so MoveTo ends on the button; a straight-down direction, for
        // example, starts the particles 20 units above it.
        this.gameObject.transform.position = summonButtonWorldUiPos - toSummonButtonMoveVariation;

        // 再生
        this.myParticleSystem.Play();

        // パーティクルを移動
        this.StartCoroutine(this.MoveTo(this.gameObject, toSummonButtonMoveVariation, this.myParticleSystem.duration / 2f, MoveToCurveType.EaseOut));

        // 終わるまで待機
        yield return new WaitUntil(() =>
        {
            bool isStopped = true;
            return this.myParticleSystem.isStopped == isStopped;
        });
    }

    /// <summary>
    /// 対象オブジェクトを計算された位置に時間をかけて移動させる.
    /// </summary>
    /// <returns>コルーチン用IEnumerator.</returns>
    /// <param name="target">The target.</param>
    /// <param name="variation">The variation.</param>
    /// <param name="time">The time.</param>
    /// <param name="curveType">Curve type.</param>
    private IEnumerator MoveTo(GameObject target, Vector3 variation, float time, MoveToCurveType curveType)
    {
        float elapsedTotalTime = 0f;
        // Offsets are added to the position captured here rather than accumulated, so each frame
        // sets an absolute position.
        Vector3 startPos = target.transform.position;

        // A time of zero or less skips the loop and leaves the object where it is.
        while (elapsedTotalTime < time)
        {
            // Uses the time controller's elapsed time so the movement follows battle speed, and
            // clamps to time so the last frame lands exactly on startPos plus variation.
            elapsedTotalTime += this.timeController.ElapsedTime();
            elapsedTotalTime = Mathf.Min(elapsedTotalTime, time);

            float posX = variation.x * elapsedTotalTime / time;
            // X and Z move linearly while Y follows the chosen curve at the normalized time; with
            // variation.y 0.5, half the time gone and a curve value of 0.8, Y is offset by 0.4.
            float posY = variation.y * this.moveToCurves[(int)curveType].Evaluate(elapsedTotalTime / time);
            float posZ = variation.z * elapsedTotalTime / time;

            target.transform.position = startPos + new Vector3(posX, posY, posZ);
            yield return null;
        }
    }

    private void LateUpdate()
    {
        // 未初期設定情報で動かないようにする
        if (!this.isInitilized)
        {
            return;
        }

        // 出現状態の時はキャラクターのズレを修正
        if (this.state == State.PlayAppear)
        {
            // Recomputed every frame because the battle camera may move; only x and z are
            // overwritten, so the particles' own rise along y is kept.
            Vector3 screenPos = BattleCamera.MainCamera.WorldToScreenPoint(this.startWorld3DPos);
            Vector3 worldUiPos = this.uiCamera.ScreenToWorldPoint(screenPos);

            int apaticleCount = this.myParticleSystem.GetParticles(this.particles);
            for (int i = 0; i < apaticleCount; i++)
            {
                ParticleSystem.Particle particle = this.particles[i];
                particle.position = new Vector3(worldUiPos.x, particle.position.y, worldUiPos.z);
                this.particles[i] = particle;
            }

            // Writes back only the count that was read, so no slots beyond the live particles are
            // added.
            this.myParticleSystem.SetParticles(this.particles, apaticleCount);
        }

        // ゲージの表示状態に応じて非表示
        if (Singleton<BattleUIManager>.Instance.FooterModule.IsShow)
        {
            this.SetVisibility(true);
        }
        else
        {
            this.SetVisibility(false);
        }
    }

    /// <summary>
    /// このビューの表示設定をする
    /// </summary>
    /// <param name="isVisible">もし<c>true</c>でこのビューを表示する;.<br/>そうでない場合は非表示.</param>
    private void SetVisibility(bool isVisible)
    {
        // Acts only on a change, so calling it every frame from LateUpdate costs nothing while the
        // footer state holds.
        if (this.isVisible != isVisible)
        {
            // startColor covers particles emitted later and the loop below recolors those already
            // alive, so hiding is immediate; alpha between 0 and 1 is the only change.
            this.myParticleSystem.startColor = isVisible ? Visible : Hide;

            int apaticleCount = this.myParticleSystem.GetParticles(this.particles);

            for (int i = 0; i < apaticleCount; i++)
            {
                ParticleSystem.Particle particle = this.particles[i];
                particle.startColor = isVisible ? Visible : Hide;
                this.particles[i] = particle;
            }

            this.myParticleSystem.SetParticles(this.particles, apaticleCount);

            this.isVisible = isVisible;
        }
    }

    /// <summary>
    /// 削除する.
    /// </summary>
    private void Remove()
    {
        // Clearing the state stops LateUpdate's repositioning; StopAllCoroutines also ends any
        // MoveTo still running and the PlayInternal that called this.
        this.state = State.Stop;

        this.StopAllCoroutines();

        if (!this.myParticleSystem.isStopped)
        {
            this.myParticleSystem.Stop();
        }

        // Nulling timeController keeps OnDestroy from unregistering a second time.
        if (Singleton<BattleGameTimeController>.CachedInstance != null)
        {
            Singleton<BattleGameTimeController>.CachedInstance.RemoveScalableTarget(this);
            this.timeController = null;
        }

        // 不要になったのでゲームオブジェクトを削除する
        BattleResourceManager.DestoryResource(this.gameObject);

        // Cleared last so Play and LateUpdate ignore this component until it is gone.
        this.isInitilized = false;
    }

    private void OnDestroy()
    {
        // Still unregisters when the object is destroyed without going through Remove.
        if (this.timeController != null)
        {
            this.timeController.RemoveScalableTarget(this);
            this.timeController = null;
        }

        this.myParticleSystem = null;

        if (this.materials != null)
        {
            this.materials.Clear();
            this.materials = null;
        }

        if (this.moveToCurves != null)
        {
            this.moveToCurves.Clear();
            this.moveToCurves = null;
        }

        this.particleRenderer = null;
        this.particles = null;
        this.uiCamera = null;
    }

    /// <summary>
    /// BattleGameTimeControllerの状態により強制的に止める、もしくは再生する.
    /// </summary>
    /// <param name="type">時間停止状態になっているかどうか.</param>
    /// <param name="gameSpeedScale">ゲーム速度.</param>
    public void OnSpeedChanged(BattleGameTimeController.GameSpeedType type, float gameSpeedScale)
    {
        // Only the Stop speed type pauses; any other type resumes a paused system with Play, which
        // continues the paused particles.
        if (type == BattleGameTimeController.GameSpeedType.Stop)
        {
            if (this.myParticleSystem.isPlaying)
            {
                // コルーチンであるWaitForSecondでも止まるが、パーティクルの再生を止められないので止める
                this.myParticleSystem.Pause();
            }
        }
        else
        {
            if (this.myParticleSystem.isPaused)
            {
                // ここで再生
                this.myParticleSystem.Play();
            }
        }
    }
}
