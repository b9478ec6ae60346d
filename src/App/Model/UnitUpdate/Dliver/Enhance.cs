/*
 * Handles one level-up of a unit's dliver growth. SetBase loads the next level's recipe materials
 * and CalcCash reads that recipe's cost. A cached clone of the unit, one level higher, serves as
 * the estimate that the stat and skill comparisons check against. GetAPIParams builds the request,
 * and Updated applies the server response, replacing local cash with the server value.
 */
using System.Collections.Generic;

namespace App.Model.UnitUpdate.Dliver
{
	public class Enhance : UpdateBase
	{
		/// <summary>
		/// Clone of the base unit with dliver_level one higher. SetBase clears it, and
		/// GetEstimateUnit rebuilds it when it is needed.
		/// </summary>
		private UserRider _estimateUnit = null;

		public Enhance()
		{
		}

		public override void SetBase(UserRider unit)
		{
			base.SetBase(unit);
			// Clears the cache so an estimate built for a previously set unit is not reused.
			this._estimateUnit = null;
			if (this.HasUpdate())
			{
				var unit_ = this.GetBase();
				// Materials come from the next level's recipe; for example, a unit at dliver level
				// 2 consumes the level 3 recipe.
				this.SetMaterials(unit_.GetDliverGrowth(unit_.dliver_level + 1).GetRecipe().GetConsumeMaterials());
			}
		}

		public override bool HasUpdate()
		{
			return this.GetBase().CanDliverEnhance();
		}

		public override bool CanUpdate()
		{
			return this.IsReady() &&
				this.HasUpdate() &&
				this.HasEnoughMaterial() &&
				this.HasEnoughtCash();
		}

		public override int CalcCash()
		{
			if (!this.HasBase()) return 0;
			var unit = this.GetBase();
			// With no growth tree selected, or at max level, the cost is 0 and no recipe lookup
			// happens.
			if (!unit.IsSelectDliverGrowthTree()) return 0;
			if (unit.IsDliverGrowthMaxLevel()) return 0;
			return unit.GetDliverGrowth(unit.dliver_level + 1).GetRecipe().cost;
		}

		protected UserRider GetEstimateUnit()
		{
			if (!this.HasBase()) return null;
			var unit = this.GetBase();

			if (this._estimateUnit != null)
			{
				// The cache is dropped if the base is a different unit, or if the base has reached
				// the estimate's level after an update, so the estimate always stays exactly one
				// level ahead.
				if (unit.id != this._estimateUnit.id ||
					unit.dliver_level == this._estimateUnit.dliver_level)
				{
					this._estimateUnit = null;
				}
			}

			// At max level no estimate is built and null is returned, which the Is*Up methods
			// treat as no increase.
			if (this._estimateUnit == null && !unit.IsDliverGrowthMaxLevel())
			{
				this._estimateUnit = unit.Clone();
				this._estimateUnit.dliver_level += 1;
			}
			return this._estimateUnit;
		}

		public override T GetEstimate<T>()
		{
			if (!this.IsReady())
			{
				UnityEngine.Debug.LogWarning("Not Ready for dliver enhance");
				return null;
			}
			return this.GetEstimateUnit() as T;
		}

		public void Updated(Service.ResponseDliverLevelup response)
		{
			this.SetUpdated(response.after);
			// The expected cash is current cash minus the recipe cost. A mismatch is only logged,
			// and the server value is stored further down regardless.
			var calcCash = UserData.OwnUser.cash - this.CalcCash();
			if (response.cash != calcCash)
			{
				UnityEngine.Debug.LogWarningFormat("dliver enhance cash mismatch, server = {0}, client = {1}", response.cash, calcCash);
			}

			this.Updated();
			UserData.OwnUser.cash = response.cash;
			UserData.NotifyChangeOwnUser();
		}

		//
		// Estimate
		//
		public override bool IsHpUp()
		{
			if (!this.IsReady()) return false;
			if (this.IsUpdated()) return base.IsHpUp();
			var estimate = this.GetEstimateUnit();
			return estimate != null ? this.GetBase().GetHp() < estimate.GetHp() : false;
		}

		public override bool IsAttackUp()
		{
			if (!this.IsReady()) return false;
			if (this.IsUpdated()) return base.IsAttackUp();
			var estimate = this.GetEstimateUnit();
			return estimate != null ? this.GetBase().GetAttack() < estimate.GetAttack() : false;
		}

		public override bool IsMoveSpeedUp()
		{
			if (!this.IsReady()) return false;
			if (this.IsUpdated()) return base.IsMoveSpeedUp();
			var estimate = this.GetEstimateUnit();
			return estimate != null ? this.GetBase().GetMoveSpeed() < estimate.GetMoveSpeed() : false;
		}

		public override bool IsSkillsUpdate()
		{
			if (!this.IsReady()) return false;

			var dliverGrowth = this.GetBase().GetDliverGrowth();
			// After an update the comparison uses the unit returned by the server instead of the
			// estimate.
			if (this.IsUpdated())
			{
				return dliverGrowth.ability_id != this.unitUpdated.GetDliverGrowth().ability_id;
			}
			var estimate = this.GetEstimateUnit();
			return estimate != null ? dliverGrowth.ability_id != estimate.GetDliverGrowth().ability_id : false;
		}

		public Dictionary<string, string> GetAPIParams()
		{
			var param = new Dictionary<string, string>();
			if (!this.IsReady()) return param;
			var unit = this.GetBase();
			// The target level is always one above the current one, and its recipe_id is sent
			// alongside it.
			var targetLevel = unit.dliver_level + 1;

			param.Add("user_unit_id", unit.id.ToString());
			param.Add("dliver_growth_tree_num", unit.dliver_growth_tree_num.ToString());
			param.Add("target_level", targetLevel.ToString());
			param.Add("recipe_id", unit.GetDliverGrowth(targetLevel).recipe_id.ToString());

			return param;
		}
	}
}
