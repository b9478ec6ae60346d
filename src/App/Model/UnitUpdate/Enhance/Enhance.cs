/*
 * Computes and submits a unit enhance that consumes material units and items. Cash cost,
 * experience, rank-ups, the special skill level-up rate and limit break are all derived from the
 * current material list and the base unit. SetBase snapshots the equipped emblems so
 * IsEmblemUpdated can compare them with the unit returned by the server. Enhanced runs after
 * SetUpdated and applies the response to the emblem, unit and cash data held in UserData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate.Enhance
{
	public class Enhance : UpdateBase
	{
		/// <summary> 強化前の装備エンブレム </summary>
		Dictionary<int, UserEmblem> beforeEmblems;

		public Enhance() : base()
		{
		}

		public override void SetBase(UserRider unit)
		{
			base.SetBase(unit);
			this.beforeEmblems = new Dictionary<int, UserEmblem>() { };
			int i = 1;
			foreach (var ue in unit.GetEmblems())
			{
				var eq = ue != null ? ue.Clone() : null;
				this.beforeEmblems.Add(i, eq);
				i++;
			}
		}

		public override UpdateType GetUpdateType()
		{
			return UpdateType.Enhance;
		}

		public EnhanceEstimate GetEstimate()
		{
			return new EnhanceEstimate(this);
		}

		public override int CalcCash()
		{
			if (!this.IsReady()) return 0;
			if (this.IsTutorial) return 0;

			var n = Data.Constant.GetFloatValue("unit_enhance_cost_n", 0f);
			var m = Data.Constant.GetFloatValue("unit_enhance_cost_m", 0f);
			// Cost is n times level to the power m, multiplied by the material count and the VIP
			// discount rate, then rounded. For example, n=10, m=1, level 20, 3 materials and a 10
			// discount give 10*20*3*0.9 = 540.
			var baseCost = n * UnityEngine.Mathf.Pow(this.GetBase().level, m);
			// NOTE: アイテム仕様改定対応
			// 詳細：#16730 3.1.3 消費ゼニー関数の修正とアイテム修正
			var discountValue = UserData.Item.GetVipValueByAttribute(Item.AttrVip.EnhanceCash);
			var rate = (100.0f - discountValue) / 100.0f;
			return UnityEngine.Mathf.RoundToInt(baseCost * this.GetMaterialCount() * rate);
		}

		public int CalcRankUpNum()
		{
			if (!this.IsReady() || !this.GetBase().IsRankLessThanMaxBase()) return 0;

			// Each material unit sharing the base's resource_unit_id adds one rank, and rank-up
			// items add their use counts on top.
			int result = this.GetMaterialUnits().Count(mat => mat.masterUnit.resource_unit_id == this.GetBase().resource_unit_id);
			result += this.GetRankupNumByItem();

			int canRankup = this.GetBase().GetCanRankupNum();
			// The total is capped at the ranks still available; for example, 2 matching units plus
			// 1 item give 3, capped to 2 if only 2 ranks remain.
			return result <= canRankup ? result : canRankup;
		}

		protected int GetRankupNumByItem()
		{
			if (!this.HasRankupItem()) return 0;

			return this.GetRankupItemNum();
		}

		protected bool HasRankupItem()
		{
			return this.GetRankupItemNum() > 0;
		}

		protected int GetRankupItemNum()
		{
			// Sums useCount over items that are usable for rank-up on this base unit.
			return this.GetMaterialItems().Sum(mat => mat.IsItem && mat.userItem.Item.IsUsableRankUp(this.unitBase) ? mat.useCount : 0);
		}

		public int CalcExp()
		{
			if (!this.IsReady()) return 0;

			int result = 0;
			foreach(var mat in this.GetMaterials())
			{
				if(mat.IsUnit)
				{
					result += mat.userUnit.GetMaterialExp(this.GetBase());
				} 
				else if(mat.IsItem && mat.userItem.Item.IsExp())
				{
					// Exp items add value times use count, truncated to int. For example, value
					// 100 and count 3 add 300, and a VIP boost of 20 then makes 360.
					result += (int)(mat.userItem.Item.value * mat.useCount);
				}
			}
			// NOTE: アイテム仕様改定対応
			// 詳細：#16730 3.1.3 消費ゼニー関数の修正とアイテム修正
			var boostValue = UserData.Item.GetVipValueByAttribute(Item.AttrVip.EnhanceExp);
			var rate = (100.0f + boostValue) / 100.0f;
			return UnityEngine.Mathf.RoundToInt(result * rate);
		}

		public int CalcTotalExp()
		{
			if (!this.HasBase()) return 0;
			return this.GetBase().exp + this.CalcExp();
		}

		public int CalcSpecialSkillUpRate()
		{
			if (!this.IsReady()) return 0;
			if (!this.GetBase().HasSpecialSkill()) return 0;
			if (this.GetBase().IsSpecialSkillMax()) return 0;

			int weight = 0;
			foreach (var mat in this.GetMaterials())
			{
				if (mat.IsUnit)
				{
					weight += mat.userUnit.GetMaterialSpecialSkellLevelupWeight(this.GetBase());
				}
				else if (mat.IsItem && mat.masterItem.IsSpecialUp(this.GetBase().unit.battle_style))
				{
					weight += (int)(mat.userItem.Item.value * mat.useCount);
				}
			}
			// With no material weight the rate is 0, so the skill's own weight and the constant
			// alone never give a chance.
			if (weight <= 0) return 0;
			var baseWeight = this.GetBase().GetSpecialSkill().weight;
			var constantValue = Data.Constant.GetIntValue("unit_enhance_special_skill_weight_boost", 0);
			// The rate comes from the sum of the skill's own weight, the material weight and the
			// constant boost.
			return SkillLevelUp.GetRate(baseWeight + weight + constantValue);
		}

		public int CalcSpecialLimitBreakUp()
		{
			// This counts material entries, not their useCount. More than one entry is logged as
			// an error but still yields a single limit break.
			var itemMaterialCount = this.GetMaterials().Count(m => m.IsItem && m.masterItem.IsSpecialLimitBreak());
			if (itemMaterialCount > 1)
			{
				UnityEngine.Debug.LogErrorFormat("special skill limit break item can only use one by one. num = {0}.", itemMaterialCount);
			}
			return itemMaterialCount >= 1 ? 1 : 0;
		}

		public bool HasNotEffectiveItem()
		{
			if (!this.HasBase()) return false;
			// True when rank-up items are chosen but give no ranks, or more ranks than the base
			// can still take.
			return this.HasRankupItem() &&
				(this.GetRankupNumByItem() <= 0 ||
				 this.GetRankupNumByItem() > this.GetBase().GetCanRankupNum());
		}

		public bool HasNotEffectiveRankupUnit()
		{
			if (!this.HasBase()) return false;
			// True when the base is already at max rank yet a same-resource unit is being
			// consumed.
			return this.GetBase().IsRankMaxBase() &&
				this.GetMaterialUnits().Any(mu => this.GetBase().resource_unit_id == mu.masterUnit.resource_unit_id);
		}

		/// <summary>
		/// レスポンスを実際に反映したのちの、クライアント側の処理
		/// </summary>
		/// <param name="response"></param>
		public void Enhanced(Service.ResponseEnhance response)
		{
			this.SetUpdated(response.after);
			// A cash mismatch is only logged; the server's cash replaces local cash at the end.
			var calcuratedCash = UserData.OwnUser.cash - this.CalcCash();
			if(response.cash != calcuratedCash)
			{
				UnityEngine.Debug.LogWarningFormat("enhance cash mismatch, server = {0}, client = {1}", response.cash, calcuratedCash);
			}

			// NOTE : エンブレム
			// 更新時に強化したエンブレムのデータをセッション内で改めて取得しLevelも更新する
			foreach (var ur in response.GetEnhanceEmblems())
			{
				// Enhanced emblems found in the session data get the new level set in place.
				var ue = UserData.Emblem.FindById(ur.id);
				if (ue != null)
				{
					ue.level = ur.level;
				}
			}
			// 更新時に外されるエンブレムのDataを削除する
			foreach (var ur in response.GetUnequipEmblems())
			{
				var ue = UserData.Emblem.FindById(ur.id);
				if (ue != null)
				{
					// Unequipped emblems are removed from whichever unit holds them, found through
					// rider_id.
					var userRider = UserData.Unit.FindById((int)ue.rider_id);
					if (userRider != null)
					{
						userRider.UnequipEmblem(ue.id);
					}
				}
			}
			// 更新時に引き継がれるエンブレム時の処理（全eqを一旦外と表示してるから）
			foreach (var ui in response.GetInheritEmblems())
			{
				var ue = UserData.Emblem.FindById(ui.id);
				if (ue != null)
				{
					// Inherited emblems are first detached from their current holder, then
					// equipped on the base unit in the slot the response gives.
					var userRider = UserData.Unit.FindById((int)ue.rider_id);
					if (userRider != null)
					{
						userRider.UnequipEmblem(ue.id);
					}
					ue.Equip(ui.slot_no, this.GetBase());
				}
			}

			this.Updated();
			//
			// Cash
			//
			UserData.OwnUser.cash = response.cash;
			UserData.NotifyChangeOwnUser();
		}


		public Dictionary<string, string> GetAPIParams()
		{
			var param = new Dictionary<string, string>();
			if (!this.IsReady()) return param;

			param.Add("base_id", this.GetBaseUnitId().ToString());
			// Material unit ids are sent as an indexed list, and items are sent as an id-to-count
			// dictionary.
			param = Service.HttpClient.AddListedPostDataIndexSafe(param, "unit_ids", this.GetMaterialUnitIds().ToArray());
			param = Service.HttpClient.AddDictionaryPostData(param, "item_ids", this.GetItemIdNumsDict());

			if (this.IsTutorial) param.Add("is_tutorial", "1");

			return param;
		}

		public bool IsEmblemUpdated(int index)
		{
			if (!this.IsUpdated() || this.unitUpdated.GetEmblem(index) == null) return false;

			UserEmblem before = null;
			// A slot with no recorded before emblem counts as changed whenever the updated unit
			// has an emblem there.
			if(!this.beforeEmblems.TryGetValue(index, out before) || before == null) return true;

			var after = this.unitUpdated.GetEmblem(index);
			// Changed if that slot now holds a different emblem or the same emblem at another
			// level.
			return before.emblem_id != after.emblem_id || before.level != after.level;
		}
	}
}
