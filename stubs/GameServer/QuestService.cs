// Game-server stand-in, quest service: the user's areas and stages (which are open to them, which
// they have cleared, their challenge and clear counts and story flags), sent with user/load and
// kept by the battle service; the master rows of quests, areas and stages the other services read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>The user's record of one stage (the client's UserStage).</summary>
	public class StageRecord
	{
		public int StageId;
		public int ChallengeNum;
		public int ClearNum;
		public DateTime LastLimitDate = DateTime.MinValue;
		public bool Cleared;
		public int BeforeAdvDone;
		public int AfterAdvDone;
	}

	public partial class UserState
	{
		/// <summary>The stages the user has played, by stage id.</summary>
		public Dictionary<int, StageRecord> StageRecords = new Dictionary<int, StageRecord>();

		/// <summary>The user's record of a stage, made when first asked for.</summary>
		public StageRecord StageRecordOf(int stageId)
		{
			StageRecord record;
			if (!StageRecords.TryGetValue(stageId, out record))
			{
				record = new StageRecord { StageId = stageId };
				StageRecords[stageId] = record;
			}
			return record;
		}
	}

	/// <summary>Reading master rows, whose values are int, long, double, string, bool, List or Dictionary.</summary>
	internal static class QuestRows
	{
		public static int Int(Dictionary<string, object> row, string key)
		{
			object v;
			return row != null && row.TryGetValue(key, out v) && v != null && !(v is string && (string)v == "") ? Convert.ToInt32(v) : 0;
		}

		public static long Long(Dictionary<string, object> row, string key)
		{
			object v;
			return row != null && row.TryGetValue(key, out v) && v != null && !(v is string && (string)v == "") ? Convert.ToInt64(v) : 0;
		}

		public static List<Dictionary<string, object>> Rows(Dictionary<string, object> row, string key)
		{
			object v;
			if (row == null || !row.TryGetValue(key, out v) || !(v is List<object>)) return new List<Dictionary<string, object>>();
			return ((List<object>)v).OfType<Dictionary<string, object>>().ToList();
		}

		public static string Date(DateTime date)
		{
			return date.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}

	public partial class GameServer
	{
		private void RegisterQuest()
		{
			onLoadUser.Add((u, reply) =>
			{
				reply["areas"] = OpenAreas(u).Select(a => UserAreaRow(u, QuestRows.Int(a, "id"))).ToList();
				reply["stages"] = OpenStages(u).Select(s => UserStageRow(u, QuestRows.Int(s, "id"))).ToList();
			});
		}

		internal Dictionary<string, object> MasterRow(string table, string key, long value)
		{
			List<Dictionary<string, object>> rows;
			if (!Masters.TryGetValue(table, out rows)) return null;
			return rows.FirstOrDefault(r => QuestRows.Long(r, key) == value);
		}

		internal List<Dictionary<string, object>> MasterRows(string table, string key, long value)
		{
			List<Dictionary<string, object>> rows;
			if (!Masters.TryGetValue(table, out rows)) return new List<Dictionary<string, object>>();
			return rows.Where(r => QuestRows.Long(r, key) == value).ToList();
		}

		/// <summary>An int constant of the master's constant table (its value is a string).</summary>
		internal int ConstantInt(string key, int fallback)
		{
			var row = Masters["constant"].FirstOrDefault(r => (r["key"] as string) == key);
			int n;
			return row != null && int.TryParse(row["value"] as string, out n) ? n : fallback;
		}

		internal bool StageCleared(UserState u, int stageId)
		{
			StageRecord record;
			return u.StageRecords.TryGetValue(stageId, out record) && record.Cleared;
		}

		/// <summary>An area is clear when every stage in it is.</summary>
		internal bool AreaCleared(UserState u, int areaId)
		{
			var stages = MasterRows("stage", "area_id", areaId);
			return stages.Count > 0 && stages.All(s => StageCleared(u, QuestRows.Int(s, "id")));
		}

		/// <summary>
		/// The areas open to the user: their quest's level and unlock stage reached, and their unlock
		/// area (if any) cleared, as UserArea.CanPlayableArea and UserQuest.CanViewableQuest ask.
		/// </summary>
		internal List<Dictionary<string, object>> OpenAreas(UserState u)
		{
			return Masters["area"].Where(a => AreaOpen(u, a)).ToList();
		}

		internal bool AreaOpen(UserState u, Dictionary<string, object> area)
		{
			var quest = MasterRow("quest", "id", QuestRows.Int(area, "quest_id"));
			if (quest == null || u.Level < QuestRows.Int(quest, "unlock_level")) return false;
			int unlockStage = QuestRows.Int(quest, "unlock_stage_id");
			if (unlockStage != 0 && !StageCleared(u, unlockStage)) return false;
			int unlockArea = QuestRows.Int(area, "unlock_area_id");
			return unlockArea == 0 || AreaCleared(u, unlockArea);
		}

		/// <summary>The stages of the open areas whose level is reached and whose unlock stages are cleared (UserStage.CanPlayableStage).</summary>
		internal List<Dictionary<string, object>> OpenStages(UserState u)
		{
			var areas = new HashSet<int>(OpenAreas(u).Select(a => QuestRows.Int(a, "id")));
			return Masters["stage"].Where(s => areas.Contains(QuestRows.Int(s, "area_id")) && StageOpen(u, s)).ToList();
		}

		internal bool StageOpen(UserState u, Dictionary<string, object> stage)
		{
			if (u.Level < QuestRows.Int(stage, "unlock_level")) return false;
			for (int i = 1; i <= 5; i++)
			{
				int unlock = QuestRows.Int(stage, "unlock_stage_id_" + i);
				if (unlock != 0 && !StageCleared(u, unlock)) return false;
			}
			return true;
		}

		/// <summary>
		/// Clears a limited stage's counts when its reset period (1 day, 2 week, 3 month, a game day
		/// starting at next_day_hour_threshold) has turned since they were stamped, as the client does.
		/// </summary>
		internal void ResetStageLimit(StageRecord record, Dictionary<string, object> stage)
		{
			if (record.LastLimitDate == DateTime.MinValue) return;
			int hour = ConstantInt("next_day_hour_threshold", 0);
			DateTime then = record.LastLimitDate.AddHours(-hour).Date, today = DateTime.Now.AddHours(-hour).Date;
			bool turned;
			switch (QuestRows.Int(stage, "limit_reset_type"))
			{
				case 1: turned = then != today; break;
				case 2: turned = then.AddDays(-(((int)then.DayOfWeek + 6) % 7)) != today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); break;
				case 3: turned = then.Year != today.Year || then.Month != today.Month; break;
				default: turned = false; break;
			}
			if (!turned) return;
			record.ChallengeNum = 0;
			record.ClearNum = 0;
			record.LastLimitDate = DateTime.Now;
		}

		/// <summary>The user's area row as the client's UserArea reads it.</summary>
		internal Dictionary<string, object> UserAreaRow(UserState u, int areaId)
		{
			return new Dictionary<string, object> { { "area_id", areaId }, { "status", AreaCleared(u, areaId) ? "clear" : "release" } };
		}

		/// <summary>The user's stage row as the client's UserStage reads it.</summary>
		internal Dictionary<string, object> UserStageRow(UserState u, int stageId)
		{
			StageRecord record;
			u.StageRecords.TryGetValue(stageId, out record);
			record = record ?? new StageRecord { StageId = stageId };
			return new Dictionary<string, object> {
				{ "stage_id", stageId }, { "challenge_num", record.ChallengeNum }, { "clear_num", record.ClearNum },
				{ "last_limit_date", QuestRows.Date(record.LastLimitDate) }, { "status", record.Cleared ? "clear" : "release" },
				{ "before_adv_done", record.BeforeAdvDone }, { "after_adv_done", record.AfterAdvDone } };
		}
	}
}
