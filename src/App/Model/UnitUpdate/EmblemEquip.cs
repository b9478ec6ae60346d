/*
 * Groups the user's emblems by emblem id and level into entries for equip selection. CreateDict
 * builds a dictionary keyed by id and level, starting each entry with Create and appending further
 * copies with Add. Dummy entries carry neither an emblem nor a user emblem list.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate
{
	public class EmblemEquip : ModelBase
	{
		/// <summary> エンブレム - ダミー </summary>
		public enum Type
		{
			Emblem,
			Dummy,
		}

		/// <summary> 並び替え </summary>
		public enum Sort
		{
			/// <summary> 挿入日(idソート) </summary>
			InsDate,
			/// <summary> レベル </summary>
			Level
		}


		public Type type;

		public Emblem emblem;

		public int level;

		protected List<UserEmblem> userEmblems;


		public bool IsEmblem { get { return this.type == Type.Emblem; } }
		public bool IsDummy { get { return this.type == Type.Dummy; } }

		public static Dictionary<string, EmblemEquip> CreateDict()
		{
			var result = new Dictionary<string, EmblemEquip>();
			// Limited emblems are excluded before grouping.
			var emblems = UserData.Emblem.GetList().Where(ue => !ue.Emblem.IsLimited()).ToList();
			foreach (var ue in emblems)
			{
				// For example, emblem_id 12 at level 3 gives key "12_3", and a second such emblem
				// joins that entry instead of creating a new one.
				var key = string.Format("{0}_{1}", ue.emblem_id, ue.level);
				EmblemEquip eq;
				if (!result.TryGetValue(key, out eq))
				{
					result.Add(key, EmblemEquip.Create(ue));
				}
				else
				{
					eq.Add(ue);
				}
			}
			return result;
		}

		public static EmblemEquip Create(UserEmblem ue)
		{
			var eq = new EmblemEquip();

			eq.type = Type.Emblem;
			eq.emblem = ue.Emblem;
			eq.level = ue.level;
			eq.userEmblems = new List<UserEmblem>();
			eq.userEmblems.Add(ue);

			return eq;
		}

		public static EmblemEquip CreateDummy()
		{
			// For a dummy, emblem and userEmblems stay null, so the list-based members such as
			// GetCount and IsAllEquiped must not be called on it.
			var eq = new EmblemEquip()
			{
				type = Type.Dummy
			};

			return eq;
		}

		public List<UserEmblem> GetEmblems()
		{
			return this.userEmblems;
		}

		public void Add(UserEmblem ue)
		{
			// Rejects an emblem with another id or level, and any emblem added to a dummy, by
			// logging an error instead of adding it.
			if (!this.IsMatch(ue))
			{
				UnityEngine.Debug.LogErrorFormat("id or level unmatch, base [ id:{0}, level:{1} ], add [ id:{2}, level:{3} ]", this.emblem.id, this.level, ue.emblem_id, ue.level);
				return;
			}
			// An emblem already in the list is logged and skipped, so each user emblem appears
			// once.
			if (this.userEmblems.Contains(ue))
			{
				UnityEngine.Debug.LogError("already contained, id = " + ue.id);
				return;
			}
			this.userEmblems.Add(ue);
		}

		public int GetCount()
		{
			return this.userEmblems.Count;
		}

		/// <summary> すべて装備済みか </summary>
		public bool IsAllEquiped()
		{
			// All returns true for an empty list.
			return this.userEmblems.All(ue => ue.HasOwner());
		}

		/// <summary> ソート用挿入日取得(DB未作成用) </summary>
		public int GetSortValueInsDate()
		{
			// Dummies and empty entries sort as 0; otherwise the largest user emblem id is used as
			// the insertion order.
			return this.IsDummy || this.userEmblems.Count <= 0
				? 0
				: this.userEmblems.Max(ue => ue.id);
		}

		/// <summary> 引数で渡したUserEmblemと自分がマッチするか確認 </summary>
		public bool IsMatch(UserEmblem ue)
		{
			// (idとlevelが同じかどうか)
			return this.IsEmblem
				&& this.emblem.id == ue.emblem_id
				&& this.level == ue.level;
		}

		/// <summary> 引数で渡したEmblemInventoryと自分がマッチするか確認 </summary>
		public bool IsMatch(EmblemEquip target)
		{
			// A null target, or a target without an emblem such as a dummy, never matches.
			if(target == null || target.emblem == null) return false;

			// (typeが同じかどうか)
			if(type != target.type) return false;
			// (emblemのidとlevelが同じかどうか)
			if(emblem.id != target.emblem.id || level != target.level) return false;

			return true;
		}
	}
}
