/*
 * Drives a Unity camera along the x axis for a battle, following a target automatically and
 * letting the player swipe to pan and pinch or right-drag to zoom. Each frame, Update checks which
 * UI area a new press landed on, counts down the return to automatic mode, eases toward the
 * target, applies manual input, clamps position and zoom, then writes Position, Rotation, Zmove
 * and FieldOfView into TargetCamera and refreshes the horizontal view range. Targets implement
 * IBattleCameraTarget, and SimpleFocus swaps itself in as a temporary target and later restores
 * the previous one. Awake must run before any of this, because it fills the static MainCamera that
 * ViewRange, CalcViewRange and CalcFocusOffset read.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Effect;

namespace BattleScene.UI
{
	/// <summary>
	/// カメラ制御
	/// </summary>
	public class BattleCamera : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Shared by every instance; Awake sets it to Camera.main and OnDestroy clears it back to
		/// null.
		/// </summary>
		public static Camera MainCamera;
		/// <summary>
		/// カメラターゲット
		/// </summary>
		public IBattleCameraTarget CameraTarget
		{
			get
			{
				return cameraTarget;
			}
			set
			{
				cameraTarget = value;
				// Switching target drops any pending manual countdown and forces automatic mode,
				// so an earlier swipe does not keep the camera away from the new target.
				returnTime = 0.0f;
				Type = CameraType.Automatic;
				// ターゲット付け替えの瞬間にカメラを強制更新してカット遅延を抑止
				Update();
				// Forced because Update's own CalcViewRange call only recomputes when Zmove
				// differs from the stored z, and a new target can move the camera without a zoom
				// change.
				CalcViewRange(true);
			}
		}

		/// <summary>
		/// ロールカメラターゲット
		/// </summary>
		[Tooltip("未設定時はCamera.mainを対象にする")]
		public Camera TargetCamera;
		/// <summary>
		/// カメラの状態（手動/自動）
		/// </summary>
		public CameraType Type;

		/// <summary>
		/// バトル時のカメラの挙動を切り替える用
		/// </summary>
		public enum CameraMode
		{
			/// <summary>
			/// バトル中のターゲットを追従するカメラ
			/// </summary>
			BattleCamera,
			/// <summary>
			/// カメラへの反映を行わない
			/// </summary>
			BattleManager,
		}
		/// <summary>
		/// In BattleManager mode Update calls Reset every frame and ToReflect writes nothing to the
		/// camera.
		/// </summary>
		public CameraMode Mode;               // 状態（バトル）

		/// <summary>
		/// カメラの操作状態
		/// </summary>
		public enum CameraType
		{
			/// <summary>
			/// 手動
			/// </summary>
			Manual,
			/// <summary>
			/// 自動
			/// </summary>
			Automatic,
		}

		[Tooltip("uGUIのraycastを使って操作対象フォーカスを識別する")]
		public bool uGuiRaycast;

		/// <summary>
		/// ターゲットカメラの初期化時に情報を引き継ぐか
		/// </summary>
		[Tooltip("初期化時にターゲットカメラの情報を引き継ぐ")]
		public bool TakeOver = true;

		/// <summary>
		/// Awake replaces the value, through SetFieldOfViewSupportedAspectRatio, with the vertical
		/// angle that fits the current screen aspect.
		/// </summary>
		[SerializeField]
		[Range(1, 90)]
		public float FieldOfView = 16.0f;     // カメラの上下幅（初期16:9）

		[Tooltip("カメラへの書き込みを停止させる")]
		public bool OverlayDisable;           // カメラへの書き込みを停止する
		public Vector3 Position;              // 位置
		public Vector3 Rotation;              // 角度
		/// <summary>
		/// Zoom offset along the camera's view direction, applied in ToReflect; a negative value
		/// pulls the camera back, and ManualLimit keeps it between zoomOutLimit and zoomInLimit.
		/// </summary>
		public float Zmove;
		public float rightLimit = 100.0f;     // 右端の制限
		public float leftLimit = -100.0f;    // 左端の制限
		public bool LimitDisable;             // 範囲制限を無効にする
		public bool MouseDisable;             // マウス制御を使えなくする
		[SerializeField]
		[Range(0.0f, 15.0f)]
		public float zoomInLimit = 1.0f;      // 寄り制限
		[SerializeField]
		[Range(-30.0f, 0.0f)]
		public float zoomOutLimit = -24.0f;   // 引き制限
		public const float aimSecond = 3.0f;  // 自動追従の強さ
		[SerializeField]
		[Range(1, 30.0f)]
		public float Response = 15.0f;
		public float scrollMargin = 0.5f;     // 端の余白
		public float maxSpeed = 2.0f;         // 自動追従の最大速度
		[Tooltip("自動カメラに戻るまでの時間 0指定時は戻らなくなる")]
		[SerializeField]
		[Range(0.0f, 60)]
		public float returnSecond = 3.0f;     // 自動カメラに戻るまでの時間(秒) 0指定でオフ
		[SerializeField]
		[Range(0.1f, 7.0f)]
		public float attenuateSecond = 4.0f;  // スワイプ減衰の強さ
		[SerializeField]
		[Range(0.1f, 5.0f)]
		public float reboundSecond = 2.0f;    // 端での跳ね返りの強さ
		[SerializeField]
		[Range(0.0f, 1.0f)]
		public float inputWaitSecond = 0.1f;

		/// <summary>
		/// Base of every Pow(friction, k / deltaTime) easing factor in this class, so the per-frame
		/// step depends on frame time.
		/// </summary>
		private const float friction = 0.98f;
		private const float ZoomDefalut = 0.0f;
		/// <summary>
		/// Set on pointer down and cleared on pointer up or by DebugFocusChecker; while uGuiRaycast
		/// is true, ManualInput reads gestures only when this is set.
		/// </summary>
		private bool isSelect = false;
		private bool isPinch = false;
		private bool isMouse = false;
		private float returnTime = 0.0f;      // （秒)
		/// <summary>
		/// スワイプ移動量の履歴
		/// </summary>
		private float[] swipes = new float[4];
		private int sIndex = 0;               // swipesの書き込み位置
		private float pinchOldDist;
		private float swipeAttenuate = 1.0f;  // スワイプ減衰率
		private float waitTime = 0.0f;
		/// <summary>
		/// A value of -1 means no previous sample, so the next drag frame only records x and does
		/// not move the camera.
		/// </summary>
		private float swipeOldTouchX = -1.0f; // 前回のタッチX座標
		private Vector2 pinchStart;

		[SerializeField]
        private GameObject shakeRoot = null;
        private CameraShake cameraShake = null;

		private IBattleCameraTarget cameraTarget;

		[SerializeField]
		private float RiderDefeatShakeTime = 0.4f;
        [SerializeField]
		private float CarrierDamageShakeTime = 0.3f;

		/// <summary>
		/// 画面をタッチ開始したとき
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnPointerDown(PointerEventData eventData)
		{
			isSelect = true;
			isPinch = false;
		}

		/// <summary>
		/// 画面を離したとき
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnPointerUp(PointerEventData eventData)
		{
			isSelect = false;
			isPinch = false;
		}

		public void SetPosition(float x, float y, float z)
		{
			Position = new Vector3(x, y, z);
		}

		public void SetPosition(Vector3 pos)
		{
			Position = pos;
		}

		public Vector3 GetPosition()
		{
			return Position;
		}

		/// <summary>
		/// 位置情報の追加セット
		/// </summary>
		public void AddPosition(float x, float y, float z)
		{
			Vector3 pos = Position;
			pos += new Vector3(x, y, z);
			Position = pos;
		}

		/// <summary>
		/// カメラのリセット
		/// </summary>
		/// <param name="isZmoveDefault">Is zmove default.</param>
		public void Reset(bool isZmoveDefault = false)
		{
			// Clears gesture state, and setting swipeAttenuate to 0 stops any remaining inertia.
			isPinch = false;
			isMouse = false;
			swipeOldTouchX = -1.0f;
			swipeAttenuate = 0.0f;
			pinchOldDist = 0.0f;
			waitTime = 0.0f;

			if (Mode == CameraMode.BattleCamera)
			{
				if (isZmoveDefault)
				{
					Zmove = ZoomDefalut;
				}

				// The camera jumps straight to target x plus focus offset. The Update call below
				// cannot loop back here, because Update only calls Reset in BattleManager mode.
				Vector3 pos = GetPosition();
				pos.x = GetCameraTargetPosByCarry();
				SetPosition(pos);
				Update();
			}
		}

		/// <summary>
		/// フォーカスのデバッグ用
		/// </summary>
		void DebugFocusChecker()
		{
			// Forces uGuiRaycast on every frame, so manual input depends on whether a press
			// started outside the listed rects.
			uGuiRaycast = true;
			Rect[] uiRects = new Rect[] {
                new Rect(0f, 0f, 128f, 128f), // Pause
                new Rect(1150f, 0f, 130f, 130f), // Menu
                new Rect(1012f, 465f, 100f, 100f), // Aim
                new Rect(112f, 560f, 1078f, 160f), // Tiles
            };

			bool triggered = false;
			Vector2 pos = new Vector2(0.0f, 0.0f);

			// タッチ
			if (Input.touchCount >= 1)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Began)
				{
					triggered = true;
					pos = Input.GetTouch(0).position;
				}
			}

			// クリック
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				triggered = true;
				pos = Input.mousePosition;
			}

			if (triggered)
			{
				isSelect = true;
				// Maps the press into a 1280x720 space with a top-left origin, matching the rects.
				// Example: on a 1920x1080 screen, a press at (960, 1080) becomes (640, 0).
				pos.x = pos.x * (1280.0f / Screen.width);
				pos.y = 720.0f - pos.y * (720.0f / Screen.height);

				for (int i = 0; i < uiRects.Length; i++)
				{
					if (!uiRects[i].Contains(pos))
					{
						continue;
					}
					isSelect = false;
					break;
				}
				isPinch = false;
			}
		}

		/// <summary>
		/// Update
		/// </summary>
		void Update()
		{
			// デバッグ用:フォーカスのチェック用処理
			DebugFocusChecker();

			// Order matters: CheckAutomatic runs before AutomaticFollow so a timed-out manual mode
			// follows in the same frame, and ManualLimit runs after input so the clamped values
			// reach ToReflect. With no target, or a stopped one, the position is left as is but is
			// still written to the camera.
			if (Mode == CameraMode.BattleCamera)
			{
				if (cameraTarget != null && !cameraTarget.IsStop())
				{
					CheckAutomatic();
					AutomaticFollow();
					if (cameraTarget.IsManualEnabled())
					{
						ManualInput();
					}
					ManualLimit();
				}
			}
			else if (Mode == CameraMode.BattleManager)
			{
				Reset();
			}

			if (!OverlayDisable)
			{
				ToReflect();
			}

			CalcViewRange();
		}

		/// <summary>
		/// Auto処理
		/// </summary>
		public void CheckAutomatic()
		{
			if (Type == CameraType.Manual)
			{
				// ToManual resets returnTime on every input frame, so with returnSecond 3 the
				// switch back happens about 3 seconds after the last touch.
				if (returnTime > 0.0f)
				{
					returnTime -= Time.deltaTime;
					if (returnTime < 0)
					{
						Type = CameraType.Automatic;
						returnTime = 0.0f;
					}
				}
			}
		}

		/// <summary>
		/// タイプをManualに切り替え
		/// </summary>
		void ToManual()
		{
			Type = CameraType.Manual;
			returnTime = returnSecond;
		}

		/// <summary>
		/// 入力にたいする処理
		/// </summary>
		void ManualInput()
		{
			// Set to 1 only when a single pointer drags this frame; it does not count fingers.
			int pinch = 0;
			Vector2 vector = new Vector2(0.0f, 0.0f);

			// With uGuiRaycast off, gestures are read wherever the press began.
			if (isSelect || !uGuiRaycast)
			{
				if (Input.touchCount == 2 || (Input.GetMouseButton(1) && !MouseDisable))
				{
					swipeOldTouchX = -1.0f;
					swipeAttenuate = 0.0f;
					if (isPinch == false)
					{
						isPinch = true;
						if (Input.touchCount == 2)
						{
							isMouse = false;
							Touch t1 = Input.GetTouch(0);
							Touch t2 = Input.GetTouch(1);
							// Finger distance is normalised by screen width and scaled by the zoom
							// range. Example: with limits 1 and -24 the range is 25, so spreading
							// the fingers by half the screen width adds 12.5 to Zmove.
							pinchOldDist = (Vector2.Distance(t1.position, t2.position) / Screen.width) * Mathf.Abs(zoomOutLimit - zoomInLimit);
						}
						else
						{
							isMouse = true;
							pinchStart = Input.mousePosition;
							pinchOldDist = 0;
						}
					}
					else
					{
						float pinchDist;
						if (!isMouse)
						{
							Touch t1 = Input.GetTouch(0);
							Touch t2 = Input.GetTouch(1);
							pinchDist = (Vector2.Distance(t1.position, t2.position) / Screen.width) * Mathf.Abs(zoomOutLimit - zoomInLimit);
							Zmove += (pinchDist - pinchOldDist);
							pinchOldDist = pinchDist;
						}
						else
						{
							// For the mouse, the distance from the right-button press point is
							// used, and the sign depends on which side of the start the cursor is:
							// dragging right zooms in and dragging left zooms out.
							pinchDist = (Vector2.Distance(pinchStart, Input.mousePosition) / Screen.width) * Mathf.Abs(zoomOutLimit - zoomInLimit);
							if (pinchStart.x < Input.mousePosition.x)
							{
								Zmove += (pinchDist - pinchOldDist);
							}
							else
							{
								Zmove -= (pinchDist - pinchOldDist);
							}
							pinchOldDist = pinchDist;
						}
					}
					// Renewed on every pinch frame, so swiping stays blocked for inputWaitSecond
					// after the pinch ends.
					waitTime = inputWaitSecond;
					ToManual();
				}
				else if (Input.touchCount == 1 || (Input.GetMouseButton(0) && !MouseDisable))
				{
					pinch = 1;
					if (Input.touchCount == 1)
					{
						vector = Input.GetTouch(0).position;
					}
					else
					{
						vector = Input.mousePosition;
					}
					ToManual();
					isPinch = false;
				}
				else
				{
					isPinch = false;
				}
			}

			// ピンチ直後にスワイプが行われるのを防ぐ
			if (waitTime > 0.0f)
			{
				waitTime -= Time.deltaTime;
			}

			if (pinch == 1 && waitTime <= 0.0f)
			{
				float move = 0.0f;

				// スワイプ処理
				if ((Mathf.Approximately(swipeOldTouchX, -1.0f)))
				{
					move = 0.0f;
					swipeOldTouchX = vector.x;
				}
				else
				{
					// カメラがｘ移動したときのタッチの移動量を換算する
					Vector3 pos_1 = TargetCamera.WorldToScreenPoint(new Vector3(TargetCamera.transform.position.x, 0, 0));
					// magnif is the fraction of screen width covered by one world unit at the
					// camera's x. Example: 128 px per unit on a 1280 px screen gives 0.1; a 64 px
					// drag to the left gives pos_value 0.05 and move -0.5, so AddPosition shifts
					// the camera +0.5 and the world follows the finger.
					Vector3 pos_2 = TargetCamera.WorldToScreenPoint(new Vector3(TargetCamera.transform.position.x + 1, 0, 0));
					float magnif = Mathf.Abs(pos_2.x - pos_1.x) / Screen.width;
					float pos_value = (swipeOldTouchX - vector.x) / Screen.width;

					// スワイプの量を決める
					move = -((1 / magnif) * pos_value) / (15 / Response);
					swipeOldTouchX = vector.x;
				}

				// Write index wraps after four entries, so only the most recent four frames count.
				swipes[sIndex++] = move;
				if (sIndex >= swipes.Length)
				{
					sIndex = 0;
				}

				// 減衰の開始
				swipeAttenuate = 1.0f;

				// 移動
				AddPosition(-move, 0, 0);
			}
			else
			{
				//スワイプ情報リセット
				swipeOldTouchX = -1.0f;

				// 減衰
				if (swipeAttenuate >= 0.01f)
				{
					float move = 0.0f;
					for (int i = 0; i < swipes.Length; i++)
					{
						move += swipes[i];
					}

					// Example: with attenuateSecond 4 at 60 fps, 0.98^240 is about 0.008, so the
					// factor shrinks by roughly 0.8% per frame until it drops under 0.01.
					swipeAttenuate *= (1.0f - Mathf.Pow(friction, attenuateSecond * (1 / Time.deltaTime)));
					// swipesの平均に減衰率をかける
					move = (move / swipes.Length) * swipeAttenuate;

					// 移動
					AddPosition(-move, 0, 0);
				}
			}
		}
		/// <summary>
		/// Manual制限処理
		/// </summary>
		void ManualLimit()
		{
			// Position is clamped only in manual mode; automatic mode clamps itself in
			// AutomaticFollow. The limits are skipped entirely if they are inverted.
			if (Type == CameraType.Manual && !LimitDisable && rightLimit >= leftLimit)
			{
				// 初めにカメラ上の制限を行う
				float limit;
				Vector3 pos = GetPosition();

				// A hard clamp to the limits comes first, and then the soft margin below pulls
				// back any overshoot into scrollMargin.
				if (pos.x < leftLimit)
				{
					pos.x = leftLimit;
					swipeAttenuate = 0.0f;
				}
				if (pos.x > rightLimit)
				{
					pos.x = rightLimit;
					swipeAttenuate = 0.0f;
				}

				// 左端
				limit = leftLimit + scrollMargin;
				if (pos.x < limit)
				{
					// Example: with reboundSecond 2 at 60 fps, 0.98^120 is about 0.09, so each
					// frame removes roughly 9% of the overshoot past the margin.
					pos.x = limit + (pos.x - limit) * (1.0f - Mathf.Pow(friction, reboundSecond * (1 / Time.deltaTime)));
					swipeAttenuate = 0.0f;
				}
				// 右端
				limit = rightLimit - scrollMargin;
				if (pos.x > limit)
				{
					pos.x = limit + (pos.x - limit) * (1.0f - Mathf.Pow(friction, reboundSecond * (1 / Time.deltaTime)));
					swipeAttenuate = 0.0f;
				}
				SetPosition(pos);
			}

			// ズームリミット
			if (Zmove < zoomOutLimit)
			{
				Zmove = zoomOutLimit;
			}
			if (Zmove > zoomInLimit)
			{
				Zmove = zoomInLimit;
			}
		}

		/// <summary>
		/// ライダーのキャリー情報を返す（ライダーが存在しないときは0）
		/// </summary>
		/// <returns>
		/// The rider carry.
		/// </returns>
		float GetRiderCarry()
		{
			float GetXPos = 0.0f;

			if (cameraTarget != null)
			{
				GetXPos = cameraTarget.GetTargetPosX();
			}

			return GetXPos;
		}

		/// <summary>
		/// 現在が何マスまで行っているのかを判定してゲージの長さを取得する
		/// </summary>
		/// <returns>
		/// The area gage number.
		/// </returns>
		int GetAreaGageNumber()
		{
			int GetSizeNum = 0;

			if (cameraTarget != null)
			{
				GetSizeNum = cameraTarget.GetAreaSize();
			}

			return GetSizeNum;
		}

		/// <summary>
		/// フォーカス位置の後ろポジションを返す
		/// </summary>
		/// <returns>
		/// The focus point.
		/// </returns>
		float GetFocusPoint()
		{
			// Shift in x that grows as the camera pulls back. It uses half the FOV times the
			// aspect ratio as an angle. Example: with FOV 16 at 16:9 the angle is about 14.2°, sin
			// is about 0.246, and Zmove -10 gives +2.46.
			return -(Zmove * Mathf.Sin(FieldOfView / 2 * ((float)Screen.width / Screen.height) * Mathf.Deg2Rad));
		}

		/// <summary>
		/// フォーカス位置から後ろポジション、ライダーキャリーの合計を取得する
		/// </summary>
		float GetCameraTargetPosByCarry()
		{
			return (GetRiderCarry() + GetFocusPoint());
		}

		float GetLeftLimitByCarry()
		{
			float leftPosX = 0.0f;

			if (cameraTarget != null)
			{
				// The left limit follows the target's own limit, shifted by the same focus offset;
				// without a target it stays 0.
				leftPosX = cameraTarget.GetLeftLimitPosX() + GetFocusPoint();
			}

			return leftPosX;
		}

		/// <summary>
		/// 自動カメラ追跡処理
		/// </summary>
		void AutomaticFollow()
		{
			float targetPosX = 0.0f;

			// リミット状況が変わる可能性があるので、リミットの反映必須
			if (!LimitDisable)
			{
				if (cameraTarget != null)
				{
					// Recomputed before the mode check, so ManualLimit also uses the current left
					// limit while the camera is manual.
					leftLimit = GetLeftLimitByCarry();
				}
			}

			if (Type != CameraType.Automatic)
			{
				return;
			}

			Vector3 pos = GetPosition();
			targetPosX = GetCameraTargetPosByCarry();

			// バリデーションかける前の目標値とり
			if (!LimitDisable)
			{
				// 右端
				targetPosX = Mathf.Min(targetPosX, (rightLimit - scrollMargin));
				// 左端
				targetPosX = Mathf.Max(targetPosX, (leftLimit + scrollMargin));
			}

			// 引き算結果
			float diff = targetPosX + (pos.x - targetPosX) * (1.0f - Mathf.Pow(friction, aimSecond * (1f / Time.deltaTime)));
			diff -= pos.x;

			// Max値を入れる
			if (diff > maxSpeed)
			{
				// The step is capped at maxSpeed world units per frame in either direction.
				diff = maxSpeed;
			}
			else if (diff < -maxSpeed)
			{
				diff = -maxSpeed;
			}

			// カメラ座標に位置を合わせる
			pos.x += diff;

			if (!LimitDisable)
			{
				// 右端
				pos.x = Mathf.Min(pos.x, (rightLimit - scrollMargin));
				// 左端
				pos.x = Mathf.Max(pos.x, (leftLimit + scrollMargin));
			}

			SetPosition(pos);
		}

		/// <summary>
		/// 画面に反映
		/// </summary>
		void ToReflect()
		{
			switch (Mode)
			{
				case CameraMode.BattleCamera:
					Vector3 calc;
					calc.x = 0;
					// Moves the eye by Zmove along the view direction given by the x rotation,
					// then adds Position.
					calc.y = -Mathf.Sin(Rotation.x * Mathf.Deg2Rad) * Zmove;
					calc.z = Mathf.Cos(Rotation.x * Mathf.Deg2Rad) * Zmove;
					calc += Position;
					TargetCamera.transform.localPosition = calc;
					TargetCamera.transform.localRotation = Quaternion.Euler(Rotation);
					TargetCamera.fieldOfView = FieldOfView;
					break;
				case CameraMode.BattleManager:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// 指定サイズに保つ（SetFieldOfView 2012/9/4）
		/// </summary>
		void SetFieldOfViewSupportedAspectRatio()
		{
			// レベルにもとづいて視野を定める ( FOV < 180 )
			// アスペクト比が 16 ： 9 でも 3 ： 2 でも，ゲーム開発者の望むとおりの視野をもたらす．
			// 4 ： 3 や 1 ： 1 など，16 ： 9 より狭いアスペクト比の場合は，垂直方向の視野を広げる．

			float verticalFOV = Mathf.Atan(1.7777778f /* 設計値 */ * Mathf.Tan(FieldOfView / 2 * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
			float realVerticalFOV = Mathf.Atan((float)Screen.height / Screen.width * Mathf.Tan(verticalFOV * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
			FieldOfView = realVerticalFOV * 2;
		}


		public Vector3 ViewRange
		{
			get
			{
				// The stored x and y are left and right edges relative to the eye, so adding
				// MainCamera's current x makes the range follow the camera; z holds the Zmove from
				// the last calculation.
				float cx = MainCamera.transform.position.x;
				return new Vector3(_viewRange.x + cx, _viewRange.y + cx, _viewRange.z);
			}
			private set
			{
				_viewRange = value;
			}
		}

		private Vector3 _viewRange;

		void CalcViewRange(bool bForce = false)
		{
			Camera cam = MainCamera;

			// Recomputed only when zoom changed or when forced, using the screen edges at
			// mid-height on the plane the view axis reaches at z = 0.
			if (!Mathf.Approximately(ViewRange.z, Zmove) || bForce)
			{
				Vector3 cameraCenterOffset = CalcFocusOffset(cam, Vector3.zero);
				float depth = cameraCenterOffset.magnitude;
				Vector3 left = cam.ViewportToWorldPoint(new Vector3(0f, 0.5f, depth));
				Vector3 right = cam.ViewportToWorldPoint(new Vector3(1f, 0.5f, depth));
				Vector3 eye = cam.transform.position;
				ViewRange = new Vector3(left.x - eye.x, right.x - eye.x, Zmove);
			}
		}

		void Awake()
		{
			MainCamera = Camera.main;

			if (TargetCamera == null)
			{
				TargetCamera = MainCamera;
			}

			// カメラの状態を引き継ぐ
			if (TakeOver)
			{
				// Copies the live camera transform and FOV so the first ToReflect does not jump;
				// the FOV is then converted for the current aspect below.
				Position = TargetCamera.transform.position;
				Rotation = TargetCamera.transform.rotation.eulerAngles;
				FieldOfView = TargetCamera.fieldOfView;
			}

			SetFieldOfViewSupportedAspectRatio();
		}

		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{
			// Type defaults to Manual, so until a target is assigned the camera waits returnSecond
			// before it turns automatic.
			returnTime = returnSecond;
		}

		void OnDestroy()
		{
			MainCamera = null;
			TargetCamera = null;
			cameraTarget = null;

			cameraShake = null;
			shakeRoot = null;
		}

		public static Vector3 CalcFocusOffset(Camera camera, Vector3 offset)
		{
			if (camera == null)
			{
				camera = MainCamera;
			}
			// Scales the forward vector so its z equals the z distance between the camera and
			// offset. Example: a camera at z -20 facing +z gives (0, 0, 20). The camera must not
			// look parallel to the xy plane, because forward.z is a divisor.
			Vector3 targetFocusOffset = camera.transform.position - offset;
			Vector3 targetFocusNormal = camera.transform.rotation * Vector3.forward;
			targetFocusNormal *= Mathf.Abs(targetFocusOffset.z) / targetFocusNormal.z;
			return targetFocusNormal;
		}

		/// <summary>
		/// Temporary target that holds the camera on a fixed x and remembers the target it
		/// replaced.
		/// </summary>
		public class SimpleFocus : IBattleCameraTarget
		{
			IBattleCameraTarget prevCameraTarget;
			float focusPositionX;
			Vector3 cameraToCenterOffset;

			public void Focus(Camera camera, Vector3 targetOffset, float focusPositionX)
			{
				this.focusPositionX = focusPositionX;
				// The CameraTarget setter runs Update before cameraToCenterOffset is set, so the
				// Reset call below places the camera with the new offset.
				var cam = Singleton<BattleUIManager>.Instance.BattleCamera;
				prevCameraTarget = cam.CameraTarget;
				cam.CameraTarget = this;
				cameraToCenterOffset = CalcFocusOffset(camera, targetOffset);
				cam.Reset(false);
			}

			public void Unfocus()
			{
				// Restores only once, clearing the stored target so a second call does nothing.
				if (prevCameraTarget != null)
				{
					Singleton<BattleUIManager>.Instance.BattleCamera.CameraTarget = prevCameraTarget;
					prevCameraTarget = null;
				}
			}

			public float GetTargetPosX()
			{
				// Subtracting the view-axis offset puts the point the camera looks at on
				// focusPositionX, not the camera itself.
				return focusPositionX - cameraToCenterOffset.x;
			}

			public float GetLeftLimitPosX()
			{
				// Keeps the previous target's distance between its left limit and its centre; this
				// needs prevCameraTarget to be set, since AutomaticFollow calls it whenever limits
				// are on.
				float leftFromCenter = prevCameraTarget.GetLeftLimitPosX() - prevCameraTarget.GetTargetPosX();
				return GetTargetPosX() + leftFromCenter;
			}

			public int GetAreaSize()
			{
				return 0;
			}

			public bool IsStop()
			{
				return false;
			}

			public bool IsManualEnabled()
			{
				// Turning manual input off stops the player from panning away during a focus.
				return false;
			}
		}

		/// <summary>
		/// バトルカメラターゲット情報
		/// </summary>
		public interface IBattleCameraTarget
		{
			float GetTargetPosX();
			float GetLeftLimitPosX();
			int GetAreaSize();
			bool IsStop();
			bool IsManualEnabled();
		}

		/// <summary>
		/// どのタイミングでシェイクを発生させるか
		/// </summary>
		public enum ShakeType
		{
            /// <summary>
			/// ライダー死亡
			/// </summary>
			RiderDefeat,
			/// <summary>
			/// キャリアダメージ
			/// </summary>
			CarrierDamage,
		}

		/// <summary>
		/// シェイクのセット
		/// </summary>
		public void Shake(ShakeType type)
		{
			// A ShakeType without a case leaves the duration at 0.
			float shakeTime = 0f;

			switch(type)
			{
				case ShakeType.RiderDefeat:
					shakeTime = RiderDefeatShakeTime;
					break;

				case ShakeType.CarrierDamage:
					shakeTime = CarrierDamageShakeTime;
					break;
			}

            // A new CameraShake is added only when none is tracked or the tracked one has a
            // shorter animeTime than requested.
            if(cameraShake == null || cameraShake.animeTime < shakeTime)
            {
	            if (shakeRoot != null)
				{
					cameraShake = shakeRoot.AddComponent<CameraShake>();

					// Settings are copied from a CameraShake on this object, and only animeTime is
					// replaced by the requested duration.
					var value = gameObject.GetComponent<CameraShake>();

					cameraShake.startTime = value.startTime;
					cameraShake.animeTime = shakeTime;
					cameraShake.strength = value.strength;
					cameraShake.posTime = value.posTime;
					cameraShake.pos_Val = value.pos_Val;
					cameraShake.posX = value.posX;
					cameraShake.posY = value.posY;
					cameraShake.posZ = value.posZ;
					cameraShake.rotTime = value.rotTime;
					cameraShake.rot_Val = value.rot_Val;
					cameraShake.rotX = value.rotX;
					cameraShake.rotY = value.rotY;
					cameraShake.rotZ = value.rotZ;
					cameraShake.obj = shakeRoot.gameObject;
				}
            }
		}
	}
}
