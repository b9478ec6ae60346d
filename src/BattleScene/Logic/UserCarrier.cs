/*
 * Controls the player's carrier in battle. The logic object drives one static visual
 * BattleCarrier, creates it on first initialization and moves it whenever the logic position
 * changes. Each model update advances the visual and places the carrier from the area-gauge tail
 * and the rear battle indexes, or unsets its position when neither exists. Start-effect events and
 * round calls advance a round-start state that decides when the camera stops, and the camera reads
 * target X values from this class. Damage and heal add to the total damage tally and replace the
 * single floating number, while defeat freezes game speed until the destruction effect finishes.
 */
namespace BattleScene.Logic {
	using System;
	using UnityEngine;
	using BattleScene.UI;

	public class UserCarrier : Carrier, BattleScene.UI.BattleCamera.IBattleCameraTarget, IBattleSaveDataReadWriter
	{
		/// <summary>
		/// Moves RoundStart, then DuringBattleStartEffectCameraAnimation on PlayStart, then
		/// DuringBattleStartEffectTrackingMainCamera on CameraAnimationComplete, then RoundStarted
		/// on OnRoundStart. ResetOnRoundClear returns it to RoundStart.
		/// </summary>
		public enum RoundStartState
		{
			RoundStart,
			DuringBattleStartEffectCameraAnimation,
			DuringBattleStartEffectTrackingMainCamera,
			RoundStarted,
		};

		/// <summary>
		/// Number of index columns the carrier is kept behind the gauge or rear index in
		/// UpdateTargetPos.
		/// </summary>
		private const Int32 CarrierAreaMargin = 3;
		private const Single CameraOffsetIndex = 4f;
		private const Single CameraLimitOffsetIndex = 2f;
		/// <summary>
		/// Subtracted from both camera X values, GetTargetPosX and GetLeftLimitPosX.
		/// </summary>
		private const Single CameraOffsetPosX = 5.00f;
		/// <summary> 同時戦闘時の補正値[%/m] </summary>
		private const Single CrossCombatAdjustRate = 0.2642125f;
		/// <summary>
		/// OnInitialize subtracts InitialPositionOffset from this to get the starting position.
		/// </summary>
		private static readonly Vector2 InitialPosition = new Vector2(-3.17055f, 0f);

		/// <summary>
		/// Static, so a carrier built by ResetOnContinue reuses the visual, because OnInitialize
		/// only builds it when null. Only DestroyBattleCarrier clears it.
		/// </summary>
		private static BattleCarrier battleCarrier;
		private readonly Single defaultSpeed;
		private Int32 maxHp = 0;
		/// <summary>
		/// Becomes true after the first completed position change. Until then both camera X getters
		/// return the fixed 4.2274.
		/// </summary>
		private Boolean isInitialCompleted = false;
		private UICarrierDisplayGauge gauge;
		private Boolean isDuringContinue = false;
		private Boolean isDieAnimComplated = false;
		private RoundStartState roundStartState = RoundStartState.RoundStart;
		/// <summary>
		/// Holds the one number shown on the carrier. Each damage or heal removes it before
		/// creating the next.
		/// </summary>
		private UIBattleNumber damageNumber;

		/// <summary>
		/// Reads the speed constant once here, and GetSpeed always returns that value.
		/// </summary>
		public UserCarrier(Int32 maxHp, Single initialPositionOffsetX = 0f) : base()
		{
			this.maxHp = maxHp;
			this.InitialPositionOffset = new Vector2(initialPositionOffsetX, 0f);
			this.SetName("User Charrier");
			this.gauge = new UICarrierDisplayGauge(this);
			this.defaultSpeed = BattleUserState.Instance.Constant.GetCarrierSpeed();
		}

		public Vector2 InitialPositionOffset { get; private set; }

		/// <summary>
		/// Stops the base destruction effect even when no visual exists.
		/// </summary>
		public static void DestroyBattleCarrier()
		{
			BattleUIManager.Instance.BattleEffect.StopBaseDestruction();
			if (battleCarrier != null) {
				battleCarrier.Destory();
				battleCarrier = null;
			}
		}

		/// <summary>
		/// HP from an aborted save is applied after Initialize, so it overwrites the constant max
		/// HP that the constructor set.
		/// </summary>
		public static UserCarrier Create(Single initialPositionOffsetX = 0f)
		{
			BattleUIManager.Instance.BattleEffect.StopBaseDestruction();

			BattleUserState state = BattleUserState.Instance;

			Int32 maxHp = state.Constant.GetCarrierHp();
			UserCarrier instance = new UserCarrier(maxHp, initialPositionOffsetX);
			instance.Initialize();

			if (BattleSaveDataController.Instance.IsAbortedFile()) {
				BattleSaveDataController.Instance.Read(instance);
			}

			return instance;
		}

		public void SetupRoundClearEffect(BattleEffectRoundClear battleEffectRoundClear)
		{
			battleEffectRoundClear.SetUserCarrier(battleCarrier.GetPos(BattleCarrier.CarrierAlignment.Center));
		}

		public void ResetOnRoundClear(BattleIndexes indexes)
		{
			// StopPos snaps the carrier to the given index position and halts the visual. Movement
			// stays off until OnRoundStart turns it on.
			this.StopPos(indexes.ToPosition());
			this.roundStartState = RoundStartState.RoundStart;
			this.SetMoveEnabled(false);
		}

		public void SetupBattleStartEffect()
		{
			BattleEffectBattleStart effectStart = BattleUIManager.Instance.BattleEffect.GetEffectBattleStart();
			effectStart.OnBattleStartEffectEvent += OnBattleStartEffectEvent;
			effectStart.SetUserCarrier(battleCarrier);
			// Movie mode stays on until OnBattleStartEffectEvent gets CameraAnimationComplete.
			battleCarrier.SetMovieMode(true);
		}

		public void SetupBattleClearEffect()
		{
			battleCarrier.Stop(false);
			this.SetMoveEnabled(false);
			BattleUIManager.Instance.BattleEffect.GetEffectBattleClear().SetUserCarrier(battleCarrier.GetPos(BattleCarrier.CarrierAlignment.Center));
		}

		/// <summary>
		/// Callers must use the returned carrier. When defeated, a new one is created at the old
		/// position and fully healed, while this instance keeps isDuringContinue set. Otherwise
		/// this instance is healed to max and the camera is reset.
		/// </summary>
		public UserCarrier ResetOnContinue()
		{
			this.isDuringContinue = true;
			UserCarrier instance = null;
			if (this.IsDefeat()) {
				// 死んでるので新しい車台を作り直す
				instance = UserCarrier.Create(0f);
				instance.StopPos(this.GetPos());	// 前の車台の位置をセット
				instance.SetHeal(this.GetMaxHp(), HealType.Heal);
			} else {
				// 生きてる車台の場合
				this.CameraReset();
				this.SetHeal(this.GetMaxHp(), HealType.Heal);
				instance = this;
			}
			return instance;
		}

		public void StopPos(Vector2 pos)
		{
			this.SetPos(pos, true);
			if (battleCarrier != null) {
				battleCarrier.Stop(true);
			}
		}

		/// <summary>
		/// Movement stays off until the recovery effect calls back. The callback clears
		/// isDuringContinue, so GetTargetPosX goes back from the left limit to its normal formula.
		/// </summary>
		public void PlayContinueEffect(Action action)
		{
			this.SetMoveEnabled(false);
			BattleUIManager.Instance.BattleEffect.CreateBaseRecovery(battleCarrier, () => {
				this.isDuringContinue = false;
				this.SetMoveEnabled(true);
				if (action != null) {
					action();
				}
			});
		}

		public override Int32 GetMaxHp()
		{
			return this.maxHp;
		}

		/// <summary>
		/// Builds the visual only when none exists. The HP gauge is created on every
		/// initialization, including when an earlier carrier's visual is reused.
		/// </summary>
		protected override void OnInitialize()
		{
			if (battleCarrier == null) {
				// 位置決め
				Vector2 pos = this.GetPos();
				Vector3 effectPos = new Vector3(pos.x, 0f, pos.y);
				battleCarrier = new BattleCarrier(effectPos);
				this.isInitialCompleted = false;
				battleCarrier.Speed = this.GetSpeed();
				// 初期位置分のオフセットがロジック内でも欲しいので、ここのタイミングで呼ぶだけ呼んでおく
				this.StopPos(Logic.UserCarrier.InitialPosition - this.InitialPositionOffset);
				// Movement stays off until the start-effect events or OnRoundStart enable it.
				this.SetMoveEnabled(false);

				if (BattleUserState.Instance.CurrentRoundNum == 1) {
					// ラウンド 1 の場合は開始エフェクトを設定する
					SetupBattleStartEffect();
				}
			}
			BattleUIManager.Instance.BattleEffect.CreateHpGauge(battleCarrier, this.gauge);
		}

		protected override void OnChangePos(Vector2 prev, Vector2 now)
		{
			if (battleCarrier != null) {
				// Logic Y becomes the visual's Z. The visual is aligned by its head, not its
				// centre.
				battleCarrier.MoveTo(new Vector3(now.x, 0f, now.y), BattleCarrier.CarrierAlignment.Head);
			}
		}

		protected override void OnChangePosComplated(Vector2 prev, Vector2 now)
		{
			if (!this.isInitialCompleted) {
				this.isInitialCompleted = true;
			}
		}

		protected override void OnSetDamage(DamageRequest request)
		{
			// Adds each applied damage value to the battle-wide total.
			BattleUserState.Instance.TotalCarrierDamage += request.Value;
		}

		protected override void OnShowDamage(DamageRequest request)
		{
			if (battleCarrier != null) {
				// ダメージ数値の削除
				if (this.damageNumber != null) {
					this.damageNumber.Remove(battleCarrier);
				}
				// ダメージ数値の生成
				BattleScene.UI.BattleEffect.DamageColorType colorType = BattleUIManager.Instance.BattleEffect.GetColorTypeByRate(request.Rate);
				// Replaces the previous number with one coloured from the damage rate, then shakes
				// the main camera if it has a BattleCamera.
				this.damageNumber = BattleUIManager.Instance.BattleEffect.CreateDamageNumber(
					battleCarrier, this, colorType,
                    request.IsCritical, request.IsEffective, request.Value
                );

				// カメラシェイク
				var camera = BattleCamera.MainCamera;
				if (camera != null) {
					var battleCamera = camera.GetComponent<BattleCamera>();
					if (battleCamera != null) {
						battleCamera.Shake(BattleCamera.ShakeType.CarrierDamage);
					}
				}
			}
		}

		protected override void OnSetHeal(DamageRequest request)
		{
			// A negative heal counts as damage. A value of -30 adds 30 to the total.
			if (request.Value < 0) {
				// 減った分を表示はダメージとして扱うため、減った分計算
				BattleUserState.Instance.TotalCarrierDamage -= request.Value;
			}
		}

		protected override void OnShowHeal(DamageRequest request)
		{
			if (battleCarrier != null) {
				// ダメージと被る可能性があるので削除
				if (this.damageNumber != null) {
					// Negative values show in the own-damage colour and positive ones in the heal
					// colour.
					this.damageNumber.Remove(battleCarrier);
				}
				// ダメージ数値の生成
				this.damageNumber = BattleUIManager.Instance.BattleEffect.CreateDamageNumber(
					battleCarrier, this,
					// ダメージが負の値の場合はタメージ、正の値の場合は回復
					(request.Value < 0) ? BattleScene.UI.BattleEffect.DamageColorType.OwnDamage : BattleScene.UI.BattleEffect.DamageColorType.Heal,
                    false, false, request.Value
				);
			}
		}

		/// <summary>
		/// Sets game speed to UIStop. isDieAnimComplated is set only when the destruction effect
		/// finishes, and IsRemovable waits for it.
		/// </summary>
		protected override void OnDefeat()
		{
			// カメラリセット
			this.CameraReset();

			// ゲーム停止
			BattleGameTimeController.Instance.SpeedType = BattleGameTimeController.GameSpeedType.UIStop;

			BattleResourceManager.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.UserCarrierBreak);
			// エフェクト再生
			BattleUIManager.Instance.BattleEffect.PlayBaseDestruction(
				battleCarrier.GetPos(BattleCarrier.CarrierAlignment.Center),
				() => {
					this.isDieAnimComplated = true;
				}
			);
		}

		protected override void OnUpdateModel(Single elapsedTime)
		{
			base.OnUpdateModel(elapsedTime);

			if (battleCarrier != null) {
				battleCarrier.Update(elapsedTime);
			}

			// 車台表示位置の更新
			this.UpdateTargetPos();
		}

		/// <summary>
		/// With a rear index, each index is shifted back by the margin, set to row 1 and made even.
		/// A rear X of 20 gives 17 and then 16, and a gauge tail of 13 gives 10. The rear side
		/// keeps the current position unless the carrier is behind that index, and with both
		/// present the smaller X wins. Without a rear index it sits a margin behind the gauge head
		/// on row 0, keeping its own Y. With neither, the position is unset.
		/// </summary>
		private void UpdateTargetPos()
		{
			BattleIndexes targetIndexes = BattleAreaManager.Instance.GetRearIndexes();
			if (targetIndexes != null) {
				// ターゲットが存在する場合

				BattleIndexes gaugeIndex = BattleAreaManager.Instance.GetAreaGaugeTailIndexes();

				Vector2 newPos = Vector2.zero;

				Vector2 lastPos = Vector2.zero;
				if (gaugeIndex != null) {

					gaugeIndex.IndexX -= CarrierAreaMargin; 
					gaugeIndex.IndexY = 1;

					if (gaugeIndex.IndexX % 2 != 0)
					{
						gaugeIndex.IndexX-- ;
					}

					newPos = gaugeIndex.ToPosition();
				}

				if (targetIndexes != null) {

					targetIndexes.IndexX -= CarrierAreaMargin; 
					targetIndexes.IndexY = 1;

					if (targetIndexes.IndexX % 2 != 0)
					{
						targetIndexes.IndexX-- ;
					}

					BattleIndexes currentIndex = BattleIndexes.CreateFrom(GetPos());

                    // 丸まり方を調整
					if (currentIndex.IndexX < targetIndexes.IndexX) {
						lastPos = targetIndexes.ToPosition();
					} else {
                        lastPos = GetPos();
					}
				}
				// エリアゲージがある場合は前に、ターゲットがある場合は後ろを探す

				if(gaugeIndex != null && targetIndexes != null) {
					// 各方向で一番近い戦闘エリアを探して比較

					if(newPos.x < lastPos.x) {
						
						this.SetPos(newPos, false);

					}else {
						
						this.SetPos(lastPos, false);
					}
					return;
				}

				if (gaugeIndex != null) {
					
					this.SetPos(newPos, false);					

				} else if(targetIndexes != null){
					
					this.SetPos(lastPos, false);
				}

				return;
			}

			if (BattleAreaManager.Instance.HasAreaGauge()) {
				BattleIndexes head = BattleAreaManager.Instance.GetAreaGaugeHead();
				BattleIndexes targetIdx = new BattleIndexes(head.IndexX - CarrierAreaMargin, 0);

				Vector2 pos = new Vector2(targetIdx.ToPosition().x, this.GetPos().y);
				this.SetPos(pos, false);

				return;
			}

			this.UnsetPos();
			return;
		}

		public override Boolean IsTargetable()
		{
			// A defeated carrier stops being a target at once, even before it becomes removable.
			return (base.IsTargetable()) && (!this.IsDefeat()) && (!this.IsRemovable());
		}

		/// <summary>
		/// On CameraAnimationComplete it leaves movie mode, enables movement after a 0.5
		/// non-stop-time wait and unsubscribes, so later events are ignored.
		/// </summary>
		public void OnBattleStartEffectEvent(BattleEffectBattleStart.BattleStartEffectEvent effectState)
		{
			switch(effectState) {
				case BattleEffectBattleStart.BattleStartEffectEvent.PlayStart:
					{
						this.roundStartState = RoundStartState.DuringBattleStartEffectCameraAnimation;
						this.SetMoveEnabled(false);
					}
					break;

				case BattleEffectBattleStart.BattleStartEffectEvent.CameraAnimationComplete:
					{
						battleCarrier.SetMovieMode(false);

						this.roundStartState = RoundStartState.DuringBattleStartEffectTrackingMainCamera;
						BattleManager.NonStopTimeWaitCoroutine(() => {
							this.SetMoveEnabled(true);
						}, 0.5f);

						BattleUIManager.Instance.BattleEffect.GetEffectBattleStart().OnBattleStartEffectEvent -= OnBattleStartEffectEvent;
					}
					break;
			}
		}

		public void OnRoundStart()
		{
			this.roundStartState = RoundStartState.RoundStarted;
			this.SetMoveEnabled(true);
		}

		private void CameraReset()
		{
			var camera = BattleCamera.MainCamera;
			if (camera != null) {
				var battleCamera = camera.GetComponent<BattleCamera>();
				if (battleCamera != null) {
					battleCamera.Reset(false);
				}
			}
		}

		/// <summary>
		/// Also waits for the destruction animation callback set in OnDefeat.
		/// </summary>
		public override Boolean IsRemovable()
		{
			return (base.IsRemovable() && this.isDieAnimComplated);
		}

		/// <summary>
		/// Removes the damage number and the HP gauge but leaves the static visual in place. The
		/// gauge is skipped when the UI manager or its effect is gone.
		/// </summary>
		protected override void OnRelease()
		{
			if (this.damageNumber != null) {
				this.damageNumber.Remove(battleCarrier);
				this.damageNumber = null;
			}
			if (battleCarrier != null &&
					BattleUIManager.CachedInstance != null &&
					BattleUIManager.CachedInstance.BattleEffect != null) {
				BattleUIManager.CachedInstance.BattleEffect.DestroyHpGauge(battleCarrier);
			}

			base.OnRelease();
		}

		public override Int32 GetTag()
		{
			return (Int32)BattleManager.BattleObjectTags.Carrier;
		}

		public override Single GetSpeed()
		{
			return (defaultSpeed);
		}

		/// <summary>
		/// With X 10 and the gauge head at 20, the adjust is 10 × 0.2642125 = 2.642125. The result
		/// is 10 + 4.2274 + 2.642125 − 5 = 11.869525. Defeat or a pending continue returns the left
		/// limit instead.
		/// </summary>
		public Single GetTargetPosX()
		{
			if (!this.isInitialCompleted) {
				return 4.2274f;
			}

			if ((this.IsDefeat() == true) || (this.isDuringContinue == true)) {
				return this.GetLeftLimitPosX();
			}

			return this.GetPos().x + 4.2274f + this.CalcCrossCombatAdjust() - CameraOffsetPosX;
		}

		public Int32 GetAreaSize()
		{
			return (BattleAreaManager.Instance.GetAreaGaugeSize());
		}

		/// <summary>
		/// With X 10 this gives 10 + 2.1137 − 5 = 7.1137.
		/// </summary>
		public Single GetLeftLimitPosX()
		{
			if (!this.isInitialCompleted) {
				return 4.2274f;
			}

			return this.GetPos().x + 2.1137f - CameraOffsetPosX;
		}

		/// <summary>
		/// Stops the camera for the whole start camera animation. During tracking it stops only on
		/// the Stop speed type, and afterwards it follows the game-stop flag.
		/// </summary>
		public Boolean IsStop()
		{
			switch (this.roundStartState) {
				case RoundStartState.DuringBattleStartEffectCameraAnimation: // ラウンド開始演出中
					// カメラ追従のタイミング調整はバトルスタート演出(滑空着艦)が終わったタイミングなのでストップ
					return true;

				case RoundStartState.DuringBattleStartEffectTrackingMainCamera: // ラウンド開始演出終了済み描画カメラジャンプ中
					return BattleGameTimeController.Instance.SpeedType == BattleGameTimeController.GameSpeedType.Stop;

				default:
					return BattleGameTimeController.Instance.IsGameStop;
			}
		}

		public Boolean IsManualEnabled()
		{
			return true;
		}

		/// <summary>
		/// Grows linearly with the X distance to the area-gauge head. It is 0 without a gauge, and
		/// also when the head can't be found, which is logged as an error.
		/// </summary>
		private Single CalcCrossCombatAdjust()
		{
			BattleAreaManager areaManager = BattleAreaManager.Instance;
			// 戦闘エリアゲージが無い場合
			if (!areaManager.HasAreaGauge())
			{
				return 0f;
			}

			BattleIndexes indexes = areaManager.GetAreaGaugeHead();
			// 万が一取れなかった場合
			if (indexes == null)
			{
				Debug.LogError("Logical error, Not found area gauge.");
				return 0f;
			}

			Single adjust = Mathf.Abs(this.GetPos().x - indexes.ToPosition().x);
			return adjust * UserCarrier.CrossCombatAdjustRate;
		}



		/// <summary>
		/// Returns default settings when no visual exists.
		/// </summary>
		public BattleScene.UI.BattleEffect.RiderAppearSettings CreateRiderAppearSetting()
		{
			BattleScene.UI.BattleEffect.RiderAppearSettings setting = new BattleScene.UI.BattleEffect.RiderAppearSettings();
			if (battleCarrier != null) {
				battleCarrier.AddViewObjToRiderAppear(ref setting);
			}
			return setting;
		}

		/// <summary>
		/// Save data holds only HP, and both methods always report success.
		/// </summary>
		public Boolean Read(BattleSaveData data)
		{
			this.SetHp(data.carrierInfo.hp);
			return true;
		}

		public Boolean Write(BattleSaveData data)
		{
			data.carrierInfo.hp = this.GetHp();
			return true;
		}

		/// <summary>
		/// Feeds the HP gauge the wrapped object's current and max HP on each query. There is never
		/// a retreat line, and the retreat rate is zero.
		/// </summary>
		private class UICarrierDisplayGauge : UIBattleHpGauge.IUIBattleHpGaugeAttribute, UIBattleGauge.IUIBattleGaugeAttribute
		{
			private readonly BattleObject obj;

			public UICarrierDisplayGauge(BattleObject obj)
			{
				this.obj = obj;
			}

			UIBattleHpGauge.UIBattleHpGaugeType UIBattleHpGauge.IUIBattleHpGaugeAttribute.GetType()
			{
				return UIBattleHpGauge.UIBattleHpGaugeType.Carrier;
			}

			public Int32 GetMaxValue()
			{
				return this.obj.GetMaxHp();
			}

			public Int32 GetCurrentValue()
			{
				return this.obj.GetHp();
			}

			public Single GetRetreatHpRate() { return 0f; }
			public Boolean IsRetreatLineVisible() { return false; }
		}
	}
}
