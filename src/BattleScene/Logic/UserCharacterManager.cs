/*
 * Runs the player's side of one battle: the deck's riders, the characters summoned from them, the
 * support riders and the per-slot special-skill-2 flags, and keeps the footer and header UI in
 * step with them. The constructor builds a BattleRider for each filled deck slot and for each
 * support. Initialize must run before Update: it creates the carrier, hooks the footer, header and
 * notifier callbacks, and reads back an aborted save; Release unhooks them again. Each frame,
 * Update advances the summon system, compares every slot's summonable state with lastState to
 * drive the slot animations, and reports the frontier line. Summoned characters sit in characters
 * at their deck index; CreateUserCharacter fills a slot and the defeat handler clears it.
 */
using System;
using System.Collections.Generic;
using App.Model;
using UI.Module.Rider.Common;
using UI.Module.Battle;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// 起動可能なユーザ操作キャラクターの管理クラス.
	/// </summary>
	public class UserCharacterManager : DeckSupportButton.IDeckSupportButtonSource, IBattleSaveDataReadWriter
	{
		/// <summary>
		/// 出現ライダー数を供給するモジュール.
		/// </summary>
		private AppearedRiderNumProvider appearedRiderNumProvider = null;

		/// <summary>
		/// 召喚管理.
		/// </summary>
		private BattleSummonSystem summonSystem;

		/// <summary>
		/// 保持しているデッキ情報.
		/// </summary>
		private readonly Deck currentDeck;

		/// <summary>
		/// ユーザーキャリアユニット.
		/// </summary>
		private UserCarrier userCarrier;

		/// <summary>
		/// ライダー一覧.
		/// </summary>
		private BattleRider[] riders;

		/// <summary>
		/// 画面が進んだラインの位置
		/// </summary>
		private BattleIndexes frontierLine = new BattleIndexes(0, 0);

		/// <summary>
		/// ライダーのキャラクター.
		/// </summary>
		private UserCharacter[] characters;

		/// <summary>
		/// 前の召喚可能状態.
		/// </summary>
		private BattleSummonSystem.SummonableState[] lastState;

		/// <summary>
		/// デッキボタンUI.
		/// </summary>
		private BattleFooterModule footer = null;

		/// <summary>
		/// 援護UI
		/// </summary>
		private BattleHeaderModule header = null;

		/// <summary>
		/// デッキ内の援護
		/// </summary>
		private Support[] supports = null;

		/// <summary>
		/// 援護ライダーの一覧
		/// </summary>
		private BattleRider[] supportRiders = null;

		/// <summary>
		/// 次の援護ライダー
		/// </summary>
		private SupportCharacter nextSupportCharacter = null;

		/// <summary>
		/// 援護ライダーのラスト・インデックス
		/// </summary>
		private int supportRiderIndex;

		/// <summary>
		/// バトルカメラ
		/// </summary>
		private BattleScene.UI.BattleCamera battleCamera;

		/// <summary>
		/// キャリアの初期位置
		/// </summary>
		private static readonly UnityEngine.Vector2 CarrierInitialPosition = new UnityEngine.Vector2(0.0f, 0.0f);

		/// <summary>
		/// 特殊スキル2を発動済みかどうか
		/// </summary>
		private bool[] isLaunchSecondarySkill;

		/// <summary>
		/// 特殊スキル2詳細表示中のインデックス
		/// </summary>
		private List<int> showSecondarySkillInfoIndex = new List<int>();

		/// <summary>
		/// Read fills this queue with the characters that were summoned when the save was written.
		/// OnRoundStart empties it only when an aborted save file exists, so those characters are
		/// rebuilt when the round starts and not during Initialize.
		/// </summary>
		private Queue<CreationParams> pendingCreateQueue = new Queue<CreationParams>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="deck">デッキ情報.</param>
		/// <param name="supports">デッキに編成する援護.</param>
		/// <param name="constant">定数.</param>
		public UserCharacterManager(Deck deck, Support[] supports, BattleUserStateConstant constant)
		{
			this.currentDeck = deck;
			this.summonSystem = new BattleSummonSystem(constant);
			this.supports = supports;
			this.footer = Singleton<BattleUIManager>.Instance.FooterModule;

			// ライダー登録.
			this.riders = new BattleRider[deck.RidersLen];
			// riders, lastState and characters are all sized deck.RidersLen and share the deck
			// index. Empty deck slots stay null in riders and keep the enum default in lastState;
			// UpdateSummonableState skips null riders, so that default is never compared.
			this.lastState = new BattleSummonSystem.SummonableState[deck.RidersLen];		// 保持状態を初期化.
			this.characters = new UserCharacter[deck.RidersLen];
			App.Model.UserRider[] deckRiders = deck.Riders;
			// Index-aligned with riders, with null entries for empty slots, and handed to the
			// special-skill launcher.
			Unit[] units = new Unit[deck.RidersLen];
			for (int i=0; i<deck.RidersLen; ++i)
			{
				App.Model.UserRider rider = deckRiders[i];
				if (rider != null) {
					this.riders [i] = new BattleRider (rider);

					// 保持状態を初期化.
					this.lastState[i] = BattleSummonSystem.SummonableState.CostInsufficient;

					// 配置ユニットの登録.
					units[i] = rider.unit;
				}
			}
			
			// 特殊スキル発動者の登録.
			Singleton<BattleSpecialSkillLauncher>.Instance.Initialize(units);

			// スペシャルスキル用コストダウン効果を列挙.
			summonSystem.CalcCostDownAbilities(this.riders, this.GetLeaderIndex());

			// 援護キャラは不変なので、コンストラクタで生成
			bool errorFlag = false;
			// supports must be non-null. If any support's unit_id has no Unit entry, the loop
			// stops and supportRiders is set to null, so the partial list is dropped and no
			// support rider appears. UpdateSupportCharacter and GetTotalSupportRiderNum treat null
			// as zero supports, but GetSupportRiderUnitId still reports every id in supports.
			this.supportRiders = new BattleRider[supports.Length];
			for (int i=0; i<supports.Length; ++i)
			{
				// Model.Supportから、サポートキャラ用のUnitを取得
				App.Model.Unit unit = App.Data.Unit.GetByKey (supports [i].unit_id);
				if (unit == null) {
					UnityEngine.Debug.LogError ("Support rider [" + supports[i].unit_id + "] is not found by Unit.");
					errorFlag = true;
					break;
				}

				// Builds a support rider from the unit master data plus the support's level
				// fields; when emblems are present they are placed in a new List.
				this.supportRiders[i] = new BattleRider(unit
					, supports[i].level
					, supports[i].special_skill_level
					, supports[i].SpecialSkillLimitBreak
					, null
					, supports [i].emblems != null ? new List<App.Model.UserEmblem> (supports [i].emblems)  : null
					, null);
			}
			if (errorFlag)
				this.supportRiders = null;

			// 援護を初期化
			this.supportRiderIndex = 0;
			
			// 特殊スキル2を発動済みかどうかを初期化
			this.isLaunchSecondarySkill = new bool[deck.RidersLen];
			ResetLaunchSecondarySkill();
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		public void Initialize()
		{
			// Keep this order. The carrier has to exist before the camera can target it, and the
			// save read has to come before UpdateSupportCharacter so the restored
			// supportRiderIndex picks the right next support.
			this.appearedRiderNumProvider = new AppearedRiderNumProvider(this);
			this.appearedRiderNumProvider.Initilize();

			this.footer.OnLongPressDeckCallback += ShowSecondarySkillInfo;
			this.footer.OnReleaseDeckCallback += HideSecondarySkillInfo;
			this.footer.OnClickDeckCallback += this.OnClickDeck;
			this.footer.OnLaunchSecondarySkillCallback += this.LaunchSecondarySkill;
			float sumonTime = 0.0f;
			// Only on round 1: the start effect is hooked and the carrier's summon time is the
			// leader's base speed times 6. For example, a base speed of 0.5 gives 3.0. Later
			// rounds pass 0.
			if (Singleton<BattleUserState>.Instance.CurrentRoundNum == 1)
			{
				SetupBattleStartEffect();
				// 走行時間を取得.
				BattleRider rider = this.riders[this.GetLeaderIndex()];
				float rad = Character.GetBaseSpeed(rider.MoveSpeed);
				sumonTime = rad * 6.0f;
			}
			// キャリアを作成
			this.userCarrier = UserCarrier.Create(sumonTime);
			this.userCarrier.SetPos(CarrierInitialPosition, false);
			this.battleCamera = Singleton<BattleUIManager>.Instance.BattleCamera;
			if (this.battleCamera != null)
			{
				this.battleCamera.CameraTarget = Singleton<BattleTutorialManager>.Instance.InjectTutorialCamera(this.userCarrier);
				this.battleCamera.Reset(true);		// 中心以外からスタートする場合に備えて、カメラをリセットしておく.
			}
			// バトル状態から復元する場合
			if (Singleton<BattleSaveDataController>.Instance.IsAbortedFile())
			{
				// Restores the support index and the secondary-skill flags, and queues the
				// summoned characters. The characters themselves are rebuilt later, in
				// OnRoundStart.
				Singleton<BattleSaveDataController>.Instance.Read(this);
			}
			// ラウンド数に応じて、ラウンドクリア時のリセットを登録.
			int roundNum = Singleton<BattleUserState>.Instance.Constant.RoundNum;
			// Registers rounds 1 through RoundNum-1. With RoundNum 3, rounds 1 and 2 get a reset
			// and clearing the last round does not.
			for (int round=1; round<roundNum; ++round)
			{
				Singleton<BattleConditionNotifier>.Instance.AddRoundClearCallback(this, round, this.OnRoundClearReset);
			}
			Singleton<BattleConditionNotifier>.Instance.AddStateCallback(this, BattleConditionNotifier.BattleObjectStateType.ObjectDefeated, this.OnCharacterDefeated);

			// Each filled slot shows its current cost and starts with an empty SP gauge.
			footer.UpdateSummonButton();
			// コストデータを設定.
			for (int i = 0; i < this.riders.Length; i++)
			{
				if (riders[i] != null)
				{
					footer.SetCharacterCost(i, riders[i].Cost);
					footer.SetSpGauge(i, 0);
				}
			}

			this.header = Singleton<BattleUIManager>.Instance.HeaderModule;
			this.header.OnSupportButtonClickCallback += this.OnClickSupportButton;
			this.header.SetSupportButtonSource(this);
			UpdateSupportCharacter();

			// 特殊スキル2の状態を更新
			UpdateSecondarySkillState();
		}

		/// <summary>
		/// 解放処理
		/// </summary>
		public void Release()
		{
			// Mirrors Initialize. It expects Initialize to have run, because
			// appearedRiderNumProvider and header are only set there.
			this.appearedRiderNumProvider.Release();
			this.appearedRiderNumProvider = null;

			this.footer.OnLongPressDeckCallback -= ShowSecondarySkillInfo;
			this.footer.OnReleaseDeckCallback -= HideSecondarySkillInfo;
			this.footer.OnClickDeckCallback -= this.OnClickDeck;
			this.footer.OnLaunchSecondarySkillCallback -= this.LaunchSecondarySkill;
			this.footer = null;

			this.header.OnSupportButtonClickCallback -= this.OnClickSupportButton;
			this.header = null;

			Singleton<BattleConditionNotifier>.Instance.RemoveAllCallbacks(this);
			Singleton<BattleSpecialSkillLauncher>.Instance.Release();
			if (null != this.summonSystem)
			{
				this.summonSystem.Release();
				this.summonSystem = null;
			}
			this.userCarrier = null;
			this.frontierLine = null;
			this.riders = null;
			this.characters = null;
			this.footer = null;
			this.header = null;
			this.supports = null;
			this.supportRiders = null;
			this.nextSupportCharacter = null;
			this.battleCamera = null;
		}

		/// <summary>
		/// 正面向けの入場演出開始
		/// </summary>
		public void SetupBattleStartEffect()
		{
			// This subscription is removed again in OnBattleStartEffectEvent once the camera
			// animation completes.
			Singleton<BattleUIManager>.Instance.BattleEffect.GetEffectBattleStart().OnBattleStartEffectEvent += OnBattleStartEffectEvent;
		}

		public void OnBattleStartEffectEvent(BattleEffectBattleStart.BattleStartEffectEvent effectState)
		{
			// SummonLeader puts the leader on the field without a cost check.
			// CameraAnimationComplete hands the camera back to the carrier and unsubscribes, so
			// the handler stops after the intro.
			switch(effectState)
			{
			case BattleEffectBattleStart.BattleStartEffectEvent.SummonLeader:
				this.SummonLeader();
				break;
			case BattleEffectBattleStart.BattleStartEffectEvent.CameraAnimationComplete:
				this.battleCamera.CameraTarget = Singleton<BattleTutorialManager>.Instance.InjectTutorialCamera(this.userCarrier);
				Singleton<BattleUIManager>.Instance.BattleEffect.GetEffectBattleStart().OnBattleStartEffectEvent -= OnBattleStartEffectEvent;
				break;
			}
		}

		/// <summary>
		/// ラウンド開始時処理
		/// </summary>
		/// <param name="round">ラウンド数</param>
		public void OnRoundStart(int round)
		{
			// 復帰機能用処理
			if (Singleton<BattleSaveDataController>.Instance.IsAbortedFile())
			{
				// Each queued entry is summoned with cost checking and counting skipped, into its
				// saved slot, and then that character's saved data is read. If summoning fails,
				// the slot stays null and the read is skipped. The summon system and the abilities
				// are read only after all characters exist.
				while (pendingCreateQueue.Count > 0)
				{
					CreationParams param = pendingCreateQueue.Dequeue();
					CreateUserCharacter(param);

					if (characters[param.deckIndex] != null)
					{
						// 召喚ライダー読み込み.
						Singleton<BattleSaveDataController>.Instance.Read(characters[param.deckIndex]);
					}
				}
				// 召喚管理.
				Singleton<BattleSaveDataController>.Instance.Read(this.summonSystem);

				// アビリティ.
				Singleton<BattleSaveDataController>.Instance.Read(Singleton<BattleAbilityList>.Instance);
			}

			// The carrier starts the round first, then every character that is on the field.
			this.userCarrier.OnRoundStart();
			foreach (UserCharacter chara in this.characters)
			{
				if (chara != null)
				{
					chara.OnRoundStart(round);
				}
			}
		}

		/// <summary>
		/// ラウンドクリア時のリセットイベント.
		/// </summary>
		/// <param name="type">タイプ.</param>
		/// <param name="round">ラウンド番号.</param>
		public void OnRoundClearReset(BattleConditionNotifier.BattleConditionType type, int round)
		{
			// The carrier is reset behind the character that reaches furthest. For each character,
			// backLen is the x of its appear index plus 1.9 times its speed, and the velocity of
			// the largest backLen is kept. For example, A with x=2 and speed 1 gives 3.9; B with
			// x=1 and speed 2 gives 4.8, so maxChar is 3.8 and the carrier goes to clearLine x
			// minus 3.8. With no characters, maxChar stays 0 and the carrier lands on clearLine.
			BattleIndexes clearLine = BattleIndexes.CreateFrom(CarrierInitialPosition);

			// 行動を開始していたキャラクターの進行度の中で、一番先頭にいる人の距離.
			Singleton<BattleSpecialSkillLauncher>.Instance.CancelSpecialSkill();
			
			// Clearing frontierLine makes the next Update treat any frontier as new and notify it.
			this.frontierLine = null;
			float max = float.MinValue;
			float maxChar = 0.0f;
			foreach (UserCharacter chara in this.characters)
			{
				if (chara == null)
				{
					continue;
				}
				
				BattleIndexes charClearIndex = Singleton<BattleAreaManager>.Instance.GetAppearIndexByChipLine(chara.GetChipLine(), clearLine);
				
				float velocity = 1.9f * chara.GetSpeed();
				float backLen = charClearIndex.ToPosition().x + velocity;
				if (max < backLen)
				{
					max = backLen;
					maxChar = velocity;
				}
			}
			
			// キャリアの最後部から、一番後ろのキャラの位置へ
			UnityEngine.Vector2 carrierResetPos = (clearLine.ToPosition() - new UnityEngine.Vector2(maxChar, 0));
			BattleIndexes carrerResetIndex = BattleIndexes.CreateFrom(carrierResetPos);
			this.userCarrier.ResetOnRoundClear(carrerResetIndex);
			foreach (UserCharacter chara in this.characters)
			{
				if (chara == null)
				{
					continue;
				}
				
				// Every character is reset relative to the same carrier index, so the group keeps
				// its formation.
				chara.ResetOnRoundClear(carrerResetIndex);
			}

			if (this.battleCamera != null)
			{
				this.battleCamera.Reset(false);		// ラウンドクリア時はグッと移動する.
			}
		}

		/// <summary>
		/// 次ラウンドへの更新イベント.
		/// </summary>
		/// <param name="roundNum">ラウンド数</param>
		public void OnSetNextRound(int roundNum)
		{
			foreach(UserCharacter chara in this.characters)
			{
				if (chara != null)
				{
                    chara.OnSetNextRound(roundNum);
				}
			}
		}

		/// <summary>
		/// ゲームオーバー後のコンティニューを行った際の再出撃状態へのリセット
		/// </summary>
		public void ResetOnContinue()
		{
			this.summonSystem.ResetOnContinue();
			// ResetOnContinue returns the carrier to use from now on, so the camera is retargeted
			// to the returned instance.
			this.userCarrier = this.userCarrier.ResetOnContinue();
			if (this.battleCamera != null)
			{
				this.battleCamera.CameraTarget = Singleton<BattleTutorialManager>.Instance.InjectTutorialCamera(this.userCarrier);
			}
			foreach(UserCharacter chara in this.characters)
			{
				if (chara != null)
				{
					chara.ResetOnContinue();
				}
			}
			// Support usage starts over from the first support, and all special-skill-2 flags are
			// cleared and pushed to the characters.
			this.supportRiderIndex = 0;
			UpdateSupportCharacter();
			this.header.ResetSupportCards();
			ResetLaunchSecondarySkill();
			UpdateSecondarySkillState();
		}

		/// <summary>
		/// デッキ選択イベント.
		/// </summary>
		/// <param name="index">インデックス.</param>
		public void OnClickDeck(int index)
		{
			// 召喚出来るかどうか判定
			if (this.CreateUserCharacter(new CreationParams(index)))
			{
			}
		}

		/// <summary>
		/// リーダーのインデックスを取得.
		/// </summary>
		private int GetLeaderIndex()
		{
			// Matches the deck's leader to a slot by unit id. It returns 0 when the leader is
			// missing or no slot holds that unit; for example, with leader unit 12 in slot 3, it
			// returns 3.
			Deck deck = this.currentDeck;
			UserRider leader = deck.GetRiderByID(deck.leader_id);
			if (leader != null)
			{
				for (int i=0; i<this.riders.Length; ++i)
				{
					BattleRider rider = this.riders[i];
					if (rider != null && rider.UnitID == leader.unit_id)
					{
						return i;
					}
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// リーダーを召喚.
		/// </summary>
		public void SummonLeader()
		{
			// Summoned only if the slot is not already on the field, with the cost check ignored.
			int leaderIndex = this.GetLeaderIndex();

			if (!IsSummonedCharacter(leaderIndex))
			{
				this.CreateUserCharacter(new CreationParams(leaderIndex, true));
			}
		}

		/// <summary>
		/// すべてのキャラクターを召喚
		/// </summary>
		public void SummonAll()
		{
			// Only filled slots that are not already summoned are created, each with the cost
			// check ignored.
			for (int i=0; i<riders.Length; ++i)
			{
				if (riders[i] != null)
				{
					if (!IsSummonedCharacter(i))
						this.CreateUserCharacter(new CreationParams(i, true));
				}
			}
		}

		/// <summary>
		/// 召喚済みなら真
		/// </summary>
		/// <returns><c>true</c>, if summoned character was ised, <c>false</c> otherwise.</returns>
		bool IsSummonedCharacter(int index)
		{
			// Summoned, BoostCostInsufficient and Other count as already on the field. States such
			// as CostInsufficient, Summonable and WaitForCool count as not summoned.
			var results = this.summonSystem.IsSummonable(this.riders[index]);
			return (results == BattleSummonSystem.SummonableState.Summoned) ||
					(results == BattleSummonSystem.SummonableState.BoostCostInsufficient) ||
					(results == BattleSummonSystem.SummonableState.Other);
		}

		/// <summary>
		/// 援護ボタンを押した時
		/// </summary>
		public bool OnClickSupportButton()
		{
			// Returns false when no support is queued or its special skill is unavailable. The
			// first delegate moves supportRiderIndex and the battle's used count forward; the
			// completion delegate then builds the next support.
			if (this.nextSupportCharacter != null)
			{
				if (!this.nextSupportCharacter.IsSpecialSkillAvailable())
					return false;

				this.nextSupportCharacter.Execute(
					() => {this.supportRiderIndex += 1; // 援護キャラクターカウント進行
							Singleton<BattleUserState>.Instance.SupportUsedCount += 1;},
					this.OnSupportSpecialSkillCompleted);

				return true;
			}
			return false;
		}

		/// <summary>
		/// 援護スキル演出が終わった時
		/// </summary>
		private void OnSupportSpecialSkillCompleted()
		{
			this.UpdateSupportCharacter();
		}

		/// <summary>
		/// 援護キャラのアップデート
		/// </summary>
		private void UpdateSupportCharacter()
		{
			// 古いキャラを削除
			if (this.nextSupportCharacter != null)
			{
				// The previous support object is removed before the next one is created. Once
				// supportRiderIndex reaches the support count, none is created: with two supports,
				// after both are used the index is 2 and nextSupportCharacter stays null.
				this.nextSupportCharacter.RemoveByRefresh();
				this.nextSupportCharacter = null;
			}

			// 次に登場するキャラを取得
			if (this.supportRiders != null && this.supportRiders.Length > 0)
			{
				if (this.supportRiderIndex < this.supportRiders.Length)
				{
					BattleRider rider = this.supportRiders[this.supportRiderIndex];
					this.nextSupportCharacter = SupportCharacter.Create(rider);
				}
			}
		}

		/// <summary>
		/// ユーザーキャラクターを作成.
		/// </summary>
		/// <param name="param">作成に必要なパラメータ.</param>
		private bool CreateUserCharacter(CreationParams param)
		{
			// Returns false for an index past the end or an empty slot. Otherwise it returns
			// summonSystem.Summon's result and passes two delegates: one builds and wires the new
			// character, and one handles a boost of a rider already on the field.
			int index = param.deckIndex;

			if ((index >= this.riders.Length) || (null == this.riders[index]))
			{
				return false;
			}

			// Forced summons show the sortie-possible slot animation first, since no cost change
			// leads up to them.
			if (param.bIgnoreCostCheck)
				footer.SetAnimationSlot(param.deckIndex, BattleRiderSlotModule.BattleSlotLifeState.SortiePossible);

			// ライダーの所持コストを更新.
			return this.summonSystem.Summon(
				this.riders[index],
				(BattleRider rider) => {
					// 出現設定を取得.
					BattleScene.UI.BattleEffect.RiderAppearSettings appearSetting = userCarrier.CreateRiderAppearSetting();

					bool isLeader = (index == this.GetLeaderIndex());
					var newChar = UserCharacter.Create(rider, index, footer, appearSetting, isLeader);
					Singleton<BattleAreaManager>.Instance.ReserveSummonableArea(userCarrier, newChar, param.forceSlotIndex);
					// On defeat, the slot's cost goes back to its initial summon cost and
					// lastState becomes CostInsufficient, so UpdateSummonableState compares
					// against that. The slot is cleared, the character leaves the skill launcher,
					// and the boost animation is cleared.
					newChar.OnPostDefeatEvent += (BattleObject obj) =>
					{
						footer.SetCharacterCost(index, rider.InitialSummonCost);
						lastState[index] = BattleSummonSystem.SummonableState.CostInsufficient;
						characters[index] = null;

						// 特殊スキル発動者から削除
						Singleton<BattleSpecialSkillLauncher>.Instance.OnRemoveUserCharacter(newChar, characters);
						footer.SetAnimationSlot(index, BattleRiderSlotModule.BattleSlotBoostState.None, 0);
					};
					
					newChar.OnHpChangeEvent += (BattleObject obj, int prevHp, int nowHp) => 
					{
						// 最大と非最大が切り替わったら＆上限ボーダー切り替えＯＫ、
						if (prevHp != nowHp)
						{
							// When HP moves onto or off its maximum, lastState is set to Other,
							// because UpdateSummonableState only acts on a change. For example,
							// 100/100 dropping to 80 makes the next Summoned check show the
							// boost-possible animation.
							if ((prevHp == obj.GetMaxHp()) || (nowHp == obj.GetMaxHp()))
							{
								lastState[index] = BattleSummonSystem.SummonableState.Other;
							}
						}
						Singleton<BattleTutorialManager>.Instance.OnRiderHpChanged(nowHp, obj.GetMaxHp());
					};

					footer.SetCharacterCost(index, rider.Cost);
					// The slot is stored before the launcher is told, because the launcher is
					// given the whole characters array.
					characters[index] = newChar;

					// 特殊スキル2の状態をセット
					newChar.UpdateSecondarySkillState(isLaunchSecondarySkill[index]);

					// キャラが生成されたので、特殊スキル発動者候補に詰める.
					Singleton<BattleSpecialSkillLauncher>.Instance.OnAddUserCharacter(newChar, characters);
					return newChar;
				},
				(BattleRider rider) => {
					// ブーストボタンを更新
					Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Boost);
					// The boost delegate plays the sound, shows the new boost level and updates
					// the cost. Setting lastState to Other forces the slot's display to refresh on
					// the next frame.
					footer.SetAnimationSlot(index, BattleRiderSlotModule.BattleSlotBoostState.Up, rider.GetBoostLevel());
				
					lastState[index] = BattleSummonSystem.SummonableState.Other;
					footer.SetCharacterCost(index, rider.Cost);
				},
				param.bIgnoreCostCheck,
				param.bSkipCount);
		}

		/// <summary>
		/// 召喚ステートのUI更新.
		/// </summary>
		private void UpdateSummonableState()
		{
			// Slot animations change only when a slot's state differs from lastState, and the new
			// state is then recorded. The tutorial is notified once per call if any slot became
			// summonable.
			bool bNotify = false;
			for (int i=0; i<this.riders.Length; ++i)
			{
				if (null != this.riders[i])
				{
					BattleSummonSystem.SummonableState state = this.summonSystem.IsSummonable(this.riders[i]);
					switch(state)
					{
					case BattleSummonSystem.SummonableState.CostInsufficient:
						if (this.lastState[i] != BattleSummonSystem.SummonableState.CostInsufficient)
						{
							footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotBoostState.None, 0);
							footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotLifeState.CostShortage);
						}
						break;
					case BattleSummonSystem.SummonableState.BoostCostInsufficient:
						if (this.lastState[i] != BattleSummonSystem.SummonableState.BoostCostInsufficient)
						{
							footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotBoostState.None, 0);
						}
						break;
					case BattleSummonSystem.SummonableState.Summonable:
						if (this.lastState[i] != BattleSummonSystem.SummonableState.Summonable)
						{
							Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RiderSummonPossible);
							footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotLifeState.SortiePossible);
							bNotify = true;
						}
						break;
					case BattleSummonSystem.SummonableState.Summoned:
						if (this.lastState[i] != BattleSummonSystem.SummonableState.Summoned)
						{
							var chara = this.characters[i];
							bool isDamaged = (chara != null) && (chara.GetHp() < chara.GetMaxHp());
							if (!isDamaged)
							{
								footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotBoostState.None, 0);
							}
							else
							{
								footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotBoostState.Possible, 0);
							}
						}
						break;
					case BattleSummonSystem.SummonableState.WaitForCool:
						// 何もしない
						break;
					default:
						// 何もしない
						break;
					}
					this.lastState[i] = state;
				}
			}
			if (bNotify)
			{
				Singleton<BattleTutorialManager>.Instance.OnCharacterSummonable();
			}
		}

		/// <summary>
		/// 毎フレーム更新.
		/// </summary>
		/// <param name="deltaTime">frame period</param>
		public void Update(float deltaTime)
		{
			// 召喚管理.
			if (null != this.summonSystem)
			{
				// Advances the summon system by the frame time before the states are read, so the
				// UI shows this frame's costs.
				this.summonSystem.Heal(deltaTime);
			}

			// 召喚可能状態を更新.
			UpdateSummonableState();

			BattleAreaManager areaManager = Singleton<BattleAreaManager>.Instance;
			// 進行方向のタテラインの更新通知
			BattleIndexes newFrontierLine = areaManager.GetFrontierIndexes();
			// A frontier is notified only when its X index is beyond the stored one; otherwise the
			// carrier's X index is sent. For example, with stored 5 and new 5, the carrier's index
			// is reported.
			if (newFrontierLine != null && (this.frontierLine == null || this.frontierLine.IndexX < newFrontierLine.IndexX))
			{
				this.frontierLine = newFrontierLine;
				Singleton<BattleConditionNotifier>.Instance.NotifyGoalLineCallback(newFrontierLine.IndexX);
			}
			else
			{
				BattleIndexes carrerIndex = BattleIndexes.CreateFrom(this.userCarrier.GetPos());
				Singleton<BattleConditionNotifier>.Instance.NotifyGoalLineCallback(carrerIndex.IndexX);
			}

			// 援護ライダーの移動ゲージ用更新
			if (areaManager.HasAreaGauge() && this.nextSupportCharacter != null)
			{
				BattleIndexes gaugeIndex = areaManager.GetAreaGaugeHead();
				if (gaugeIndex != null)
				{
					UnityEngine.Vector2 gaugePosition = gaugeIndex.ToPosition();
					// The support character follows the area gauge's head, with y lowered by a
					// fixed 2.1137.
					gaugePosition.y -= 2.1137f;
					this.nextSupportCharacter.SetPos(gaugePosition, true);
				}
			}
		}

		/// <summary>
		/// 必殺ゲージを人数分加算.
		/// </summary>
		/// <param name="point"> ポイント</param>
		private void AddSpecialSkillPoint(int point)
		{
			// Every character on the field gets the full amount; the points are not split among
			// them.
			foreach(var chara in this.characters)
			{
				if (null != chara)
				{
					chara.GainSpecialSkillPoint(point);
				}
			}
		}

		/// <summary>
		/// キャラクターを削除
		/// </summary>
		/// <param name="type">通知タイプ</param>
		/// <param name="obj">BattleObject</param>
		private void OnCharacterDefeated(BattleConditionNotifier.BattleObjectStateType type, BattleObject obj)
		{
			// Retreated objects give nothing, and only rewards whose receiver tag is 0 add points.
			if (!obj.IsRetreated())
			{
				IBattleReward rewarder = obj.GetReward();
				if (rewarder != null)
				{
					// 受け取り側が0の場合のみ、倒した時の報酬を加算する
					if (rewarder.GetReceiverTag() == 0)
					{
						this.AddSpecialSkillPoint(rewarder.GetSpecialSkillPoint());
					}
				}
			}
		}

		/// <summary>
		/// 必殺ポイント最大値を加算.
		/// </summary>
		public void ChargeMaxSpecialSkillPointAll()
		{
			foreach(UserCharacter chara in this.characters)
			{
				if (chara != null)
				{
					chara.ChargeMaxSpecialPoint();
				}
			}
		}

		/// <summary>
		/// 特殊スキル2発動フラグをリセット
		/// </summary>
		private void ResetLaunchSecondarySkill()
		{
			for (int i = 0; i < this.isLaunchSecondarySkill.Length; i++)
			{
				this.isLaunchSecondarySkill[i] = false;
			}
		}

		/// <summary>
		/// 特殊スキル2の状態を全キャラクターに通知
		/// </summary>
		private void UpdateSecondarySkillState()
		{
			for (int i = 0; i < this.isLaunchSecondarySkill.Length; i++)
			{
				UserCharacter chara = this.characters[i];
				if (chara != null)
				{
					chara.UpdateSecondarySkillState(this.isLaunchSecondarySkill[i]);
				}
			}
		}

		/// <summary>
		/// 特殊スキル2の説明を表示
		/// </summary>
		private void ShowSecondarySkillInfo(int index)
		{
			if (this.characters[index] == null || !this.characters[index].HasSecondarySkill())
			{
				// 特殊スキル2を持っていない
				return;
			}

			// Held slots are kept in press order and the earliest one still held is shown. Holding
			// slot 2 and then slot 0 shows 2; releasing 2 shows 0; releasing 0 hides the detail.
			this.showSecondarySkillInfoIndex.Add (index);

			this.characters[this.showSecondarySkillInfoIndex[0]].ShowSecondarySkillInfo();
		}

		/// <summary>
		/// 特殊スキル2の説明を非表示
		/// </summary>
		private void HideSecondarySkillInfo(int index)
		{
			// RemoveAll drops every entry for that slot, including repeats from pressing it more
			// than once.
			showSecondarySkillInfoIndex.RemoveAll (item => item == index);
			
			if (showSecondarySkillInfoIndex.Count > 0) {
				this.characters [showSecondarySkillInfoIndex [0]].ShowSecondarySkillInfo ();
			} else {
				Singleton<BattleUIManager>.Instance.SecondarySkillDetail.Hide ();
			}
		}

		/// <summary>
		/// 特殊スキル2を発動
		/// </summary>
		private void LaunchSecondarySkill(int index)
		{
			// Each slot can launch once until ResetLaunchSecondarySkill runs. The flag is set only
			// after setup succeeds on a character that has the skill.
			if (this.isLaunchSecondarySkill[index])
			{
				// 発動済み
				return;
			}

			// 発動MPは無視(バトル中しか使えないので)
			UserCharacter character = this.characters[index];
			if (character == null || !character.HasSecondarySkill())
			{
				// 特殊スキル2を所持しないキャラクターを指定した
				return;
			}

			character.SetupSecondarySkill();

			this.isLaunchSecondarySkill[index] = true;

			character.UpdateSecondarySkillState(true);
		}

		public UserCarrier GetUserCarrier()
		{
			return this.userCarrier;
		}

		/// <summary>
		/// リーダーのVisible_objectにNoLineのシェーダを渡す関数.
		/// </summary>
		public void SetLeaderNoLineShader()
		{
			// The leader's slot must hold a summoned character.
			this.characters[GetLeaderIndex()].SetNoLineShader();
		}

		/// <summary>
		/// 援護ライダーのインデックスを取得
		/// </summary>
		/// <returns></returns>
		public int GetCurrentIndex()
		{
			return this.supportRiderIndex;
		}

		/// <summary>
		/// 援護ライダーの総数を取得
		/// </summary>
		/// <returns></returns>
		public int GetTotalSupportRiderNum()
		{
			if (null != this.supportRiders)
			{
				return this.supportRiders.Length;
			}
			return 0;
		}

		/// <summary>
		/// 総援護のUnit IDを配列で返す関数。
		/// </summary>
		/// <returns></returns>
		public long[] GetSupportRiderUnitId()
		{
			var ids = new long[supports.Length];
			for(int i = 0 ; i < supports.Length ; ++i)
			{
				ids [i] = supports [i].unit_id;
			}
			return ids;
		}

		/// <summary>
		/// The support index is taken as saved. The flags are copied only when the lengths match;
		/// otherwise the current flags stay. Characters are matched by unit id: Summoned ones are
		/// queued for OnRoundStart with their saved slot, and WaitForCool ones show a dead slot.
		/// </summary>
		public bool Read(BattleSaveData data)
		{
			// 援護使用回数.
			this.supportRiderIndex = data.supportInfo.supportUseCount;

			// 特殊スキル2発動フラグ.
			if (data.secondarySkillInfo.isLaunch != null && data.secondarySkillInfo.isLaunch.Length == this.isLaunchSecondarySkill.Length)
			{
				data.secondarySkillInfo.isLaunch.CopyTo(this.isLaunchSecondarySkill, 0);
			}

			// 各キャラクター情報.
			for (int i = 0; i < this.riders.Length; ++i)
			{
				BattleRider rider = this.riders[i];
				if (rider != null)
				{
					var charInfo = data.charInfoList.Find((BattleSaveData.CharacterInfo info) => { return info.unitId == rider.UnitID; });
					if (charInfo != null)
					{
						// 召喚中だったキャラクターはラウンド開始時に再生成する.
						if (charInfo.state == BattleSaveData.CharacterInfo.LifeState.Summoned)
						{
							this.pendingCreateQueue.Enqueue(new CreationParams(i, true, true, charInfo.appearSlotIndex));
						}
						else if (charInfo.state == BattleSaveData.CharacterInfo.LifeState.WaitForCool)
						{
							// スロットを死亡状態で出す.
							footer.SetAnimationSlot(i, BattleRiderSlotModule.BattleSlotLifeState.Dead);
						}
					}
				}
			}

			return true;
		}

		public bool Write(BattleSaveData data)
		{
			// 援護使用回数.
			data.supportInfo.supportUseCount = UnityEngine.Mathf.Max(this.supportRiderIndex, 0);

			// 特殊スキル2発動フラグ.
			data.secondarySkillInfo.isLaunch = new bool[isLaunchSecondarySkill.Length];
			this.isLaunchSecondarySkill.CopyTo(data.secondarySkillInfo.isLaunch, 0);

			// キャリア.
			this.userCarrier.Write(data);

			// 非召喚中.
			foreach(var rider in this.riders)
			{
				if (rider != null)
				{
					// Every rider is first marked NoSummon. Characters that are on the field and
					// not defeated write their own data afterwards, so they write after this
					// default.
					data.SetCharacterLifeState(rider.UnitID, BattleSaveData.CharacterInfo.LifeState.NoSummon);
				}
			}

			// キャラクター本体.
			foreach(var chara in this.characters)
			{
				if (chara != null)
				{
					if (!chara.IsDefeat())
					{
						chara.Write(data); // 死んだキャラクターは保存しない.
					}
				}
			}

			// 召喚管理.
			this.summonSystem.Write(data);

			// アビリティ.
			Singleton<BattleAbilityList>.Instance.Write(data);

			return true;
		}

		/// <summary>
		/// デバッグ用の情報を返す.
		/// </summary>
		/// <returns>デバッグ用の情報.</returns>
		public string GetDebugInfo()
		{
			// Joins the debug text of every deck rider and then every support rider.
			string debugInfo = string.Empty;

			if (null != this.riders)
			{
				foreach(BattleRider rider in this.riders)
				{
					if (null != rider)
					{
						debugInfo += rider.GetDebugInfo();
					}
				}
			}

			if (null != this.supportRiders)
			{
				debugInfo += "援軍:";
				foreach(BattleRider rider in this.supportRiders)
				{
					if (null != rider)
					{
						debugInfo += rider.GetDebugInfo();
					}
				}
			}

			return debugInfo;
		}

		/// <summary>
		/// Registered with BattleStateRateManager to supply a base rate equal to the number of this
		/// manager's characters on the field.
		/// </summary>
		private class AppearedRiderNumProvider : BattleStateRateManager.IBattleStateRateProvider
		{
			private UserCharacterManager adaptee;

			public AppearedRiderNumProvider(UserCharacterManager adaptee)
			{
				this.adaptee = adaptee;
			}

			public void Initilize()
			{
				Singleton<BattleStateRateManager>.Instance.RegisterProvider(this);
			}

			public void Release()
			{
				// Unregisters only when CachedInstance is non-null.
				if (Singleton<BattleStateRateManager>.CachedInstance != null)
				{
					Singleton<BattleStateRateManager>.CachedInstance.UnregisterProvider(this);
				}
			}

			public bool IsAvailable(App.Model.BattleStateRate rate, BattleStateRateManager.IBattleStateRateOwner owner)
			{
				// Handles only the AppearedRiderNum rate type.
				if (rate.type == (int)App.Model.BattleStateRate.Type.AppearedRiderNum)
				{
					return true;
				}
				return false;
			}

			public float GetBaseRate(int filter_type, long filter_value)
			{
				// None counts every character that is not defeated; Attribute counts those whose
				// attack attribute equals filter_value. For example, three on the field with two
				// matching gives 2.0. An unknown filter type returns 1.0.
				float charaNum = 1.0f;
				switch ((App.Model.BattleStateRate.AppearedRiderNumFilterType)filter_type)
				{
				case App.Model.BattleStateRate.AppearedRiderNumFilterType.None:
					charaNum = Array.FindAll(adaptee.characters,
											chara => chara != null && !chara.IsDefeat()).Length;
					break;
				case App.Model.BattleStateRate.AppearedRiderNumFilterType.Attribute:
					charaNum = Array.FindAll(adaptee.characters,
											chara => chara != null && !chara.IsDefeat() && chara.GetAttackAttribute() == filter_value).Length;
					break;
                default:
					break;
				}
				return charaNum;
			}
		}

		/// <summary>
		/// forceSlotIndex is -1 when no slot is forced. The shorter constructors default the flags
		/// they don't take to false.
		/// </summary>
		private struct CreationParams
		{
			public readonly int deckIndex;
			public readonly bool bIgnoreCostCheck;
			public readonly bool bSkipCount;
			public readonly int forceSlotIndex;

			public CreationParams(int deckIndex, bool bIgnoreCostCheck, bool bSkipCount, int forceSlotIndex)
			{
				this.deckIndex = deckIndex;
				this.bIgnoreCostCheck = bIgnoreCostCheck;
				this.bSkipCount = bSkipCount;
				this.forceSlotIndex = forceSlotIndex;
			}

			public CreationParams(int deckIndex)
				: this(deckIndex, false, false, -1)
			{
			}

			public CreationParams(int deckIndex, bool bIgnoreCostCheck)
				: this(deckIndex, bIgnoreCostCheck, false, -1)
			{
			}
		}
	}
}
