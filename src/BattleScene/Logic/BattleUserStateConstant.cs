/*
 * Collects one battle's fixed settings when the battle is set up. It takes the user, stage, event
 * and guild data passed in. It also reads numeric constants from App.Data.Constant and turns them
 * into seconds, rates and tables. The summon level table for the user's level is sorted by level
 * once in the constructor. After that the getters only read stored values. Summon point getters
 * apply the class's multiplier constants and round down. Other getters look up drop rates, fever
 * critical rates, series attack bonuses and the GvG time-limit state.
 */
using UnityEngine;
using System.Collections.Generic;

using UI.Module.Battle;


namespace BattleScene.Logic
{
	/// <summary>
	/// バトルユーザーステート定数
	/// </summary>
	public class BattleUserStateConstant
	{
		#region 募集パラメータ
		/// <summary>募集常数(初期)</summary>
		private const float SummonParamRateInit = 1f;
		
		/// <summary>募集常数(Lv)</summary>
		private const float SummonParamRateLvCost = 1f;
		
		/// <summary>募集常数(回復)</summary>
		private const float SummonParamRateHeal = 1f;
		
		/// <summary>募集常数(撃破)</summary>
		private const float SummonParamrateDefeat = 1f;
		
		/// <summary>募集常数(Max)</summary>
		private const float SummonParamRateMax = 1f;
		
		/// <summary>募集常数(コスト)</summary>
		private const float SummonParamRateSummonRate = 1f;
		#endregion
		
		/// <summary>通常の好きなシリーズ追加レート</summary>
		private const float FavoriteSeriesAttackUpRateNone = 1f;
		
		/// <summary>ドロップレート定数最大値</summary>
		public const int RewardDropRateMax = 10000;
		
		/// <summary>フィーバー数</summary>
		public const int FeverCount = 7;

		// ユーザーパラメータ
		private readonly App.Model.Level					userLevel;
		/// <summary>
		/// Highest level in the sorted summon table, or 0 when the table is empty.
		/// </summary>
		private readonly int								summonMaxLevel;
		/// <summary>
		/// Kept sorted by ascending level; GetSummonLevel depends on this order.
		/// </summary>
		private readonly List<App.Model.Summon>				summonList;
		
		/// <summary>
		/// Seconds; the constant is stored in thousandths, so 1500 becomes 1.5.
		/// </summary>
		private readonly float								attackDelayTime;
		private readonly float								defenseContinuousTime;
		private readonly float								knockBackPowRate;
		private readonly float								knockBackRecoverSpeed;
		private readonly float								continueKnockBackLength;
		private readonly float								continueStunTime;
		private readonly int								maxRivalAppearCount;
		private readonly int								currentRivalAppearCount;
		private readonly float								carrierSpeed;
		private readonly float								specialPointUpRate;
		private readonly int								summonPointOnContinue;
		private readonly int								feverCriticalRate;
		private readonly int								guildSeriesId;
		/// <summary>
		/// May be null; GetFavoriteSeriesAttackUpRate checks for that before scanning.
		/// </summary>
		private readonly int[]								favoriteSeriesIds;
		private readonly float								favoriteSeriesAttackUpRateNormal;
		private readonly float								favoriteSeriesAttackUpRateEvent;
		private readonly List<App.Model.Ability>			guildBufAbilies;
		/// <summary>
		/// Set only when event data is passed in; CheckGvgTimeLimit reads its EndRemainingTime.
		/// </summary>
		private readonly App.Model.Quest 					FeatureQuest = null;
		
		/// <summary>ドロップレートテーブル</summary>
		private int[]										dropRateTable;

		/// <summary>ミッション情報</summary>
		public App.Model.Mission[] Missions { get; private set; }
		/// <summary>バトル情報</summary>
		public App.Model.Battle Battle { get; private set; }
		/// <summary>ユーザー情報</summary>
		public App.Model.User User { get; private set; }
		/// <summary>ステージ情報</summary>
		public App.Model.Stage Stage { get; private set; }
		/// <summary>ラウンド数情報</summary>
		public int RoundNum { get; private set; }
		/// <summary>ユーザー開始時の経験値</summary>
		public int PrevExp { get; private set; }
		/// <summary>ユーザー開始時の所持金</summary>
		public int PrevCash { get; private set; }
		public bool IsGvg { get; private set; }
		/// <summary>敵隊 </summary>
		public App.Model.UserFeatureRival Rival { get; private set; }
		/// <summary>イベント情報</summary>
		public App.Model.UserFeature Feature { get; private set; }
		/// <summary>中レンジ区分の閾値</summary>
		public int RideEnergyThresholdMiddle { get; private set; }
		/// <summary>大レンジ区分の閾値</summary>
		public int RideEnergyThresholdLarge { get; private set; }

		// バトルデータのセットアップ
		public BattleUserStateConstant(App.Model.User user, App.Model.Stage stage, App.Model.Battle battle, int roundNum, App.Model.Mission[] mission, App.Model.UserFeature feature, int guildSeriesId, int[] favoriteSeriesIds, long[] guildBufAbilityIds)
		{
			this.User = user;
			this.PrevExp = user.exp;
			this.PrevCash = user.cash;
			// A missing level entry is logged, not thrown, and construction carries on.
			this.userLevel = App.Data.Level.GetByKey(user.level);
			if (this.userLevel == null)
			{
				Debug.LogError ("UserLevel table is not found : level " + user.level);
			}
			this.Missions = mission;
			this.Battle = battle;
			this.Stage = stage;
			this.RoundNum = roundNum;
			this.Feature = feature;
			this.IsGvg = false;
			this.FeatureQuest = null;

			// Rival, the GvG flag and FeatureQuest are filled in only when event data is given;
			// otherwise Rival stays unset and IsGvg stays false.
			if (feature != null) {
				this.Rival = feature.rival;
				if (feature.Feature != null && feature.Feature.IsGvg()) {
					IsGvg = true;
				}
				FeatureQuest = App.Data.Quest.GetQuestByFeatureId(feature.feature_id);
			}

			List<App.Model.Summon> summonLevels = App.Data.Summon.GetByKey(userLevel.summon_id);
			if 	(summonLevels == null)
			{
				Debug.LogError ("Summon table is not found : summon id " + userLevel.summon_id);
			}

			
			// Copied before sorting, so the shared table from App.Data.Summon keeps its order.
			summonList = new List<App.Model.Summon>(summonLevels);
			summonList.Sort (
				(smLevel1, smLevel2) =>
				{
					// Subtracting levels orders them ascending; for example, levels 5, 1, 3 become
					// 1, 3, 5.
					return smLevel1.level - smLevel2.level;
				}
			);
			if (summonList.Count > 0) {
				summonMaxLevel = summonList [summonList.Count - 1].level;
			} else {
				summonMaxLevel = 0;
			}

			{
				// 攻撃冷却
				int value = App.Data.Constant.GetIntValue ("battle_attack_delay_time", 0);
				// Every constant here defaults to 0 when the key is missing, so a missing key
				// gives a zero duration or rate, not an error.
				attackDelayTime = (float)value / 1000f;
			}

			{
				// ガード持続時間
				int value = App.Data.Constant.GetIntValue ("battle_defense_continuous_time", 0);
				defenseContinuousTime = (float)value / 1000f;
			}

			{
				// ノックバック発生確率
				int value = App.Data.Constant.GetIntValue ("battle_knockback_rate", 0);
				// Stored in ten-thousandths, so 2500 becomes a probability of 0.25.
				knockBackPowRate = (float)value / 10000f;
			}

			{
				// 戦車ノックバック回復スピード
				float value = App.Data.Constant.GetFloatValue ("battle_knockback_recover_speed", 0);
				knockBackRecoverSpeed = value;
			}

			{
				// 継続ノックバック長さ
				float value = App.Data.Constant.GetFloatValue ("battle_continue_knockback_length", 0);
				continueKnockBackLength = value;
			}

			{
				// 継続スタン！！
				int value = App.Data.Constant.GetIntValue ("battle_continue_stun_time", 0);
				continueStunTime = (float)value / 1000f;
			}

			{
				// 輸送機移動スピード
				carrierSpeed = App.Data.Constant.GetFloatValue ("battle_carrier_speed", 0);
			}

			{
				// ライダー撃破時の必殺技ポイント上昇補正値
				specialPointUpRate = App.Data.Constant.GetFloatValue ("battle_special_point_up_rate", 0);
			}
			
			{
				// コンティニュー時に付与する召喚ポイント
				summonPointOnContinue = App.Data.Constant.GetIntValue ("battle_continue_summon_point", 0);
			}
			
			{
				// 各連打数に対するドロップ確率
				dropRateTable = new int[8];
				// Eight entries, indexes 0 to 7, matching the range GetDropRateByRiderNum accepts
				// (0 to FeverCount).
				dropRateTable[0] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_0", 0);
				dropRateTable[1] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_1", 0);
				dropRateTable[2] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_2", 0);
				dropRateTable[3] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_3", 0);
				dropRateTable[4] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_4", 0);
				dropRateTable[5] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_5", 0);
				dropRateTable[6] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_6", 0);
				dropRateTable[7] = App.Data.Constant.GetIntValue ("battle_reward_drop_rate_7", 0);
			}

			{
				// フィーバー発動時に必殺技のダメージが数倍になる確率
				feverCriticalRate = App.Data.Constant.GetIntValue ("battle_fever_critical_rate", 0);
			}

			{
				// 中レンジ区分の閾値
				RideEnergyThresholdMiddle = App.Data.Constant.GetIntValue ("ride_energy_threshold_middle", 0);

				// 大レンジ区分の閾値
				RideEnergyThresholdLarge = App.Data.Constant.GetIntValue ("ride_energy_threshold_large", 0);
			}

			this.guildSeriesId = guildSeriesId;
			this.favoriteSeriesIds = favoriteSeriesIds;
			
			{
				// 攻撃倍率 ギルド得意シリーズ
				favoriteSeriesAttackUpRateNormal = App.Data.Constant.GetFloatValue ("favorite_series_attack_up_rate_normal", FavoriteSeriesAttackUpRateNone);
			}
			
			{
				//攻撃倍率　イベント得意、好きシリーズ
				favoriteSeriesAttackUpRateEvent = App.Data.Constant.GetFloatValue ("favorite_series_attack_up_rate_event", FavoriteSeriesAttackUpRateNone);
			}

			{
				// ギルドバフアビリティ
				guildBufAbilies = new List<App.Model.Ability>();
				// A null id array leaves the list empty; ids with no ability entry are skipped,
				// not added as null.
				if(guildBufAbilityIds != null)
				for(int i = 0; i < guildBufAbilityIds.Length; i++) {
					App.Model.Ability ability = App.Data.Ability.GetByKey(guildBufAbilityIds[i]);
					if(ability != null) {
						guildBufAbilies.Add(ability);
					}
				}
			}
		}
		
		/// <summary>ユーザーレベル情報を取得</summary>
		public App.Model.Level GetLevel()
		{
			return this.userLevel;
		}
		
		/// <summary>召喚レベル情報を取得</summary>
		public App.Model.Summon GetSummonLevel(int level)
		{
			App.Model.Summon smLevel = null;
			
			// Scans the whole sorted list and keeps the last entry whose level is not above the
			// one requested. Example: with levels 1, 3 and 5, a request for 4 returns level 3. A
			// request below the lowest level returns null.
			foreach (App.Model.Summon l in summonList)
			{
				if (l.level <= level)
				{
					smLevel = l;
				}
			}
			
			return smLevel;
		}
		
		/// <summary>ユーザーの召喚レベルからmaxレベルを取得</summary>
		public int GetMaxSummonLevel()
		{
			return this.summonMaxLevel;
		}
		
		/// <summary>初期召喚ポイント取得</summary>
		public int GetInitalSummonPoint()
		{
			App.Model.Summon smLevel = GetSummonLevel(1);
			// The table must hold an entry at level 1 or lower; otherwise GetSummonLevel returns
			// null here.
			return Mathf.FloorToInt(smLevel.start_point * SummonParamRateInit);
		}
		
		/// <summary>召喚レベルアップコスト取得</summary>
		public int GetSummonLevelUpCost(App.Model.Summon smLevel)
		{
			return Mathf.FloorToInt(smLevel.cost * SummonParamRateLvCost);
		}
		
		/// <summary>召喚による回復量取得（１秒当たり）</summary>
		public int GetSummonHealPoint(App.Model.Summon smLevel)
		{
			// The multiply and divide by 100 cancel out, and SummonParamRateHeal is 1, so the
			// result is raise_per_sec rounded down.
			return Mathf.FloorToInt((smLevel.raise_per_sec * 100 / 100f) * SummonParamRateHeal);
		}
		
		/// <summary>コンティニュー時に付与する召喚ポイント取得</summary>
		public int GetSummonPointOnContinue()
		{
			return summonPointOnContinue;
		}
		
		/// <summary>召喚撃破による回復量取得</summary>
		public int GetSummonPointByDefeat(App.Model.Summon smLevel, int basePoint)
		{
			// Example: basePoint 30 and kill_rate 1.5 give 45; the result is rounded down after
			// multiplying.
			return Mathf.FloorToInt(basePoint * smLevel.kill_rate * SummonParamrateDefeat);
		}

		/// <summary>召喚ポイント上限取得</summary>
		public int GetSummonMaxPoint(App.Model.Summon smLevel)
		{
			return Mathf.FloorToInt(smLevel.max_point * SummonParamRateMax);
		}

		/// <summary>召喚コスト取得</summary>
		public int GetSummonCost(BattleRider rider, int bufRate)
		{
			// bufRate is a percentage discount. Example: Cost 150 with bufRate 10 gives 150 × 90 /
			// 100 = 135.
			return Mathf.FloorToInt(rider.Cost * (100 - bufRate) / 100f * SummonParamRateSummonRate);
		}

		/// <summary>輸送機HP取得</summary>
		public int GetCarrierHp()
		{
			return this.userLevel.max_base_hp;
		}
		
		/// <summary>攻撃発動クールタイム秒数取得</summary>
		public float GetAttackDelayTime()
		{
			return this.attackDelayTime;
		}

		/// <summary>投げガード持続秒数取得</summary>
		public float GetDefenseContinuousTime()
		{
			return this.defenseContinuousTime;
		}
		
		/// <summary>ノックバック発生確率取得</summary>
		public float GetKnockBackPowRate()
		{
			return this.knockBackPowRate;
		}

		/// <summary>ノックバック復旧速度取得</summary>
		public float GetKnockBackRecoverSpeed()
		{
			return this.knockBackRecoverSpeed;
		}

		/// <summary>継続ノックバック時の移動距離取得</summary>
		public float GetContinueKnockBackLength()
		{
			return this.continueKnockBackLength;
		}

		/// <summary>継続スタン発動秒数取得</summary>
		public float GetContinueStunTime()
		{
			return this.continueStunTime;
		}

		/// <summary>ライダー無し時の輸送機の移動速度取得</summary>
		public float GetCarrierSpeed()
		{
			return this.carrierSpeed;
		}

		/// <summary>ライダー撃破時の必殺技ポイント上昇補正値取得</summary>
		public float GetSpecialPointUpRate()
		{
			return this.specialPointUpRate;
		}

		/// <summary>ドロップ確率取得</summary>
		public int GetDropRateByRiderNum(int num)
		{
			// FeverCount (7) is the last valid index, so num 8 or any negative number returns 0.
			if (num < 0 || num > FeverCount)
			{
				// 範囲外は0を返す
				return 0;
			}

			return this.dropRateTable[num];
		}

		/// <summary>クリティカル確率取得</summary>
		public int GetCriticalRateByRiderNum(int num)
		{
			//フィーバー発動中（＝フィーバータイムボーナス設定済）
			if (num == FeverCount)
			{
				// A critical rate exists only at exactly FeverCount riders; every other count
				// returns 0.
				return this.feverCriticalRate;
			}
			else
			{
				//現在はフィーバー中のみクリティカルレート
				return 0;
			}
		}

		//好きシリーズ、ギルドバフアビリティ
		public float GetFavoriteSeriesAttackUpRate(int seriesId)
		{
			float rate = FavoriteSeriesAttackUpRateNone;

			// The bonus applies only when the series is non-zero and matches a non-zero guild
			// series; any other case keeps the neutral rate of 1.
			if(seriesId == 0 || guildSeriesId == 0 || seriesId != guildSeriesId)
				return rate;

			rate = favoriteSeriesAttackUpRateNormal;
			if(favoriteSeriesIds != null) {
				for(int i = 0; i < favoriteSeriesIds.Length; i++) {
					if(seriesId == favoriteSeriesIds[i]) {
						// A guild-series match that is also in the favorite list gets the event
						// rate instead of the normal one. The first match ends the scan.
						rate = favoriteSeriesAttackUpRateEvent;
						break;
					}
				}
			}

			return rate;
		}

		public List<App.Model.Ability> GetGuildBufAbilities()
		{
			return guildBufAbilies;
		}
		
		public bool CheckGvgTimeLimit()
		{
			if (this.IsGvg) {
				// Takes the smaller of the rival's remaining seconds and the event quest's
				// remaining time. The limit counts as reached when the rival reports a time limit
				// or that smaller value is exactly 0. Outside GvG this always returns false.
				int remainFeatureSec = Mathf.Min(Rival.CalcRemainingSec(), FeatureQuest.EndRemainingTime);
				if (this.Rival.IsTimeLimit ()|| remainFeatureSec == 0) {

				return true;
				}
			}
			return false;
		}
		
		
	}
}
