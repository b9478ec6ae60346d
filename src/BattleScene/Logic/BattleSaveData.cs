/*
 * Holds what is needed to restore a battle in progress as one serializable object. It covers
 * per-character summon state, ability progress, user battle statistics, carrier hp, the battle's
 * start and round responses kept as text, and the data for retrying a server call. Character
 * entries are keyed by unit id and created on first write through the Set methods. Whether a
 * suspended battle exists is judged from the stored start response, and whether a retry is pending
 * is judged from the retry token type, which SetRetryKey and ClearRetryKey set and reset.
 */
using System.Collections.Generic;
using System;

namespace BattleScene.Logic
{
	[Serializable]
	public class BattleSaveData
	{
		[Serializable]
		public class CharacterInfo
		{
			public enum LifeState
			{
				NoSummon,
				WaitForCool,
				Summoned,
			}
			
			public long unitId;
			/// <summary>
			/// A character created by GetOrCreateInfo starts as NoSummon with zero cool time, boost
			/// step and skill points.
			/// </summary>
			public LifeState state = LifeState.NoSummon;
			public float coolTime;
			public int summonCount;		// 매 라운드마다 Reset되어야 한다.
			public int boostStep;
			public float specialSkillPoint;
			public int appearSlotIndex;	// [0, 2]
			public float appearedTime = 0.0f;		// 등장했을 때의 게임 시간(float)
		}

		[Serializable]
		public struct BattleInfo
		{
			public string battle;	// Json data
			public int stageID;
			public int deckID;
			// Battle/Start response data, Battle/Result에서 받은 데이터라는 컨셉
			// Battle/RoundNext 응답에서 받은 데이터는 RoundNextResponse 변수로 관리
			public string StartResponse;
			public string RoundNextResponse;
			public int currentRoundNum;
		}

		[Serializable]
		public struct CarrierInfo
		{
			public int hp;
		}

		[Serializable]
		public class AbilityInfo
		{
			public string uKey;
			public bool active;
			public bool[] condition;
			public int[] conditionCumulativeValues;
			public int invocationCount;
		}

		[Serializable]
		public class AbilityInstanceInfo
		{
			public string abilityUKey;
			public int charId;
			public float time;
		}

		[Serializable]
		public struct RetryRequestInfo
		{
			/// <summary>
			/// None marks that no retry is pending; HasAccessToken tests only this value.
			/// </summary>
			public enum TokenType
			{
				None,
				BattleStart,
				BattleRoundNext,
				BattleContinue
			}

			public string keyToken;
			public TokenType tokenType;
			public int roundOffset;
			public string postData;
			public long battleId;
		}

		[Serializable]
		public struct SecondarySkillInfo
		{
			public bool[] isLaunch;
		}

		[Serializable]
		public struct SummonInfo
		{
			public float summonCost;
			public int summonLevel;
		}

		[Serializable]
		public struct SupportInfo
		{
			public int supportUseCount;
		}

		[Serializable]
		public struct UserInfo
		{
			public int riderDefeatCount;
			public int totalCarrirDamage;
			public int supportUsedCount;
			public int maxAttackDamage;
			public int dropRainbow;
			public int dropGold;
			public int dropSilver;
			public int dropCopper;
			public int dropIron;
			public float realTotalTime;
			public float displayBaseTime;
			public float loseTimeConditionOffset;
			public int rivalHpDamage;
			public int[] comboIds;
			public int[] comboCounts;
		}

		/// <summary>
		/// There is one entry per unit id as long as entries are added only through
		/// GetOrCreateInfo.
		/// </summary>
		public List<CharacterInfo> charInfoList = new List<CharacterInfo>();
		public SupportInfo supportInfo = new SupportInfo();
		public SecondarySkillInfo secondarySkillInfo = new SecondarySkillInfo();
		public UserInfo userInfo = new UserInfo();
		public BattleInfo battleInfo = new BattleInfo();
		public SummonInfo summonInfo = new SummonInfo();
		public CarrierInfo carrierInfo = new CarrierInfo();
		public List<AbilityInfo> abilityInfoList = new List<AbilityInfo>();
		public List<AbilityInstanceInfo> abilityInstanceInfo = new List<AbilityInstanceInfo>();
		/// <summary>
		/// retryRequestInfo is a struct field, so the retry methods assign its members in place;
		/// changing a local copy would leave the save unchanged.
		/// </summary>
		public RetryRequestInfo retryRequestInfo = new RetryRequestInfo();
		public bool bEnabled = true;

		/// <summary>
		/// A save counts as resumable as soon as a start response has been stored, whatever the
		/// other fields hold; a null or empty StartResponse means there is no suspended battle.
		/// </summary>
		public bool HasSuspendData()
		{
			return string.IsNullOrEmpty(battleInfo.StartResponse) == false;
		}

		/// <summary>
		/// keyToken itself is not checked, so calling SetRetryKey with a token and TokenType.None
		/// still makes this return false.
		/// </summary>
		public bool HasAccessToken()
		{
			return retryRequestInfo.tokenType != RetryRequestInfo.TokenType.None;
		}

		/// <summary>
		/// Round numbering starts at zero, so round 0 is the first round.
		/// </summary>
		public bool IsFirstRound()
		{
			return battleInfo.currentRoundNum == 0;
		}

		/// <summary>
		/// Linear search by unit id; a missing unit gets a new default entry appended. As a result,
		/// the first Set call for a unit creates its entry and later calls update the same object.
		/// </summary>
		CharacterInfo GetOrCreateInfo(long unitId)
		{
			CharacterInfo info = charInfoList.Find((a) => { return a.unitId == unitId; });
			if (info == null)
			{
				info = new CharacterInfo();
				info.unitId = unitId;
				charInfoList.Add(info);
			}
			return info;
		}

		/// <summary>
		/// Each setter below changes one field and creates the character entry if needed, so they
		/// can be called in any order.
		/// </summary>
		public void SetCharacterSummonCount(long unitId, int count)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.summonCount = count;
		}

		public void SetCharacterCoolTime(long unitId, float coolTime)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.coolTime = coolTime;
		}

		public void SetCharacterBoostStep(long unitId, int step)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.boostStep = step;
		}

		public void SetCharacterSpecialSkillPoint(long unitId, float specialSkillPoint)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.specialSkillPoint = specialSkillPoint;
		}

		public void SetCharacterAppearSlotIndex(long unitId, int index)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.appearSlotIndex = index;
		}

		public void SetCharacterLifeState(long unitId, CharacterInfo.LifeState state)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.state = state;
		}

		public void SetAppearedTime(long unitId, float appearedTime)
		{
			CharacterInfo info = GetOrCreateInfo(unitId);
			info.appearedTime = appearedTime;
		}

		/// <summary>
		/// All five retry fields are overwritten together, so no value from an earlier retry is
		/// left behind.
		/// </summary>
		public void SetRetryKey(string token, long battleID, RetryRequestInfo.TokenType type, string postData, int offset)
		{
			retryRequestInfo.keyToken = token;
			retryRequestInfo.battleId = battleID;
			retryRequestInfo.tokenType = type;
			retryRequestInfo.roundOffset = offset;
			retryRequestInfo.postData = postData;
		}

		/// <summary>
		/// Resets the retry data to the same state as a new save, so HasAccessToken returns false
		/// afterwards.
		/// </summary>
		public void ClearRetryKey()
		{
			retryRequestInfo.keyToken = null;
			retryRequestInfo.battleId = 0;
			retryRequestInfo.tokenType = RetryRequestInfo.TokenType.None;
			retryRequestInfo.roundOffset = 0;
			retryRequestInfo.postData = null;
		}
	}
}
