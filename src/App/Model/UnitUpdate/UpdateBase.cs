using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate
{
	/// <summary>
	/// One update of a user unit (enhance, evolve, dliver enhance): the base unit, the materials it
	/// consumes and, once the server has answered, the updated unit. Before the answer the Is*Up
	/// checks are made by the subclasses against their estimate; after it, here, against the
	/// updated unit.
	/// </summary>
	public abstract class UpdateBase
	{
		protected UserRider unitBase;
		protected UserRider unitUpdated;
		protected List<ConsumeMaterial> materials = new List<ConsumeMaterial>();

		public bool IsTutorial { get; protected set; }

		protected UpdateBase()
		{
		}

		public virtual UpdateType GetUpdateType()
		{
			return UpdateType.None;
		}

		/// <summary>
		/// A new base drops the materials and the result of the previous one.
		/// </summary>
		public virtual void SetBase(UserRider unit)
		{
			this.unitBase = unit;
			this.unitUpdated = null;
			this.materials = new List<ConsumeMaterial>();
		}

		public UserRider GetBase()
		{
			return this.unitBase;
		}

		public bool HasBase()
		{
			return this.unitBase != null;
		}

		public int GetBaseUnitId()
		{
			return HasBase() ? this.unitBase.id : 0;
		}

		public bool IsBase(UnitMaterial mat)
		{
			return HasBase() && mat != null && mat.IsUnit && mat.unit.id == this.unitBase.id;
		}

		public void Clear()
		{
			this.unitBase = null;
			this.unitUpdated = null;
			this.materials = new List<ConsumeMaterial>();
		}

		public void SetTutorial(bool isTutorial)
		{
			this.IsTutorial = isTutorial;
		}

		public void SetMaterials(List<ConsumeMaterial> list)
		{
			this.materials = list ?? new List<ConsumeMaterial>();
		}

		/// <summary>
		/// The material is among those chosen: the same user unit, or an item of the same id.
		/// </summary>
		public bool IsInMaterial(UnitMaterial mat)
		{
			if (mat == null) return false;
			if (mat.IsUnit) return this.materials.Any(m => m.IsUnit && m.idUser == mat.unit.id);
			if (mat.IsItem) return this.materials.Any(m => m.IsItem && m.idMaster == mat.item.item_id);
			return false;
		}

		public List<ConsumeMaterial> GetMaterials()
		{
			return this.materials;
		}

		public List<ConsumeMaterial> GetMaterialUnits()
		{
			return this.materials.Where(mat => mat.IsUnit).ToList();
		}

		public List<ConsumeMaterial> GetMaterialItems()
		{
			return this.materials.Where(mat => mat.IsItem).ToList();
		}

		/// <summary>
		/// The chosen materials as list entries: one per unit, one per item used.
		/// </summary>
		public List<UnitMaterial> GetUnitMaterials()
		{
			return this.materials.SelectMany(mat => mat.ConvertToUnitMaterials()).ToList();
		}

		/// <summary>
		/// A rare unit is among the material units.
		/// </summary>
		public bool HasMaterialUnitRare()
		{
			return GetMaterialUnits().Any(mat => mat.masterUnit != null && mat.masterUnit.IsRare());
		}

		/// <summary>
		/// Each unit counts once, each item by its use count.
		/// </summary>
		public int GetMaterialCount()
		{
			return this.materials.Sum(mat => mat.IsItem ? mat.useCount : 1);
		}

		public List<int> GetMaterialUnitIds()
		{
			return GetMaterialUnits().Select(mat => mat.idUser).ToList();
		}

		public Dictionary<long, int> GetItemIdNumsDict()
		{
			var dict = new Dictionary<long, int>();
			foreach (var mat in GetMaterialItems())
			{
				if (!dict.ContainsKey(mat.idMaster)) dict.Add(mat.idMaster, 0);
				dict[mat.idMaster] += mat.useCount;
			}
			return dict;
		}

		/// <summary>
		/// A base with at least one material.
		/// </summary>
		public bool IsReady()
		{
			return HasBase() && this.materials.Count > 0;
		}

		public virtual bool HasUpdate()
		{
			return IsReady();
		}

		public virtual bool CanUpdate()
		{
			return IsReady() && HasEnoughMaterial() && HasEnoughtCash();
		}

		public bool HasEnoughMaterial()
		{
			return this.materials.All(mat => mat.HasEnough());
		}

		public bool HasEnoughtCash()
		{
			return UserData.OwnUser.HasEnoughCash(CalcCash());
		}

		public abstract int CalcCash();

		/// <summary>
		/// The unit as it would be after the update; null where the subclass makes no estimate.
		/// </summary>
		public virtual T GetEstimate<T>() where T : class
		{
			return null;
		}

		public Hashtable GetAnimationParams()
		{
			return new Hashtable { { "Update", this } };
		}

		protected void SetUpdated(UserRider updated)
		{
			this.unitUpdated = updated;
		}

		public bool IsUpdated()
		{
			return this.unitUpdated != null;
		}

		public UserRider GetUpdated()
		{
			return this.unitUpdated;
		}

		/// <summary>
		/// Applies the server's result to the user data: the consumed user units are removed, the
		/// items used up, and the base is replaced by the updated unit. Unit materials named only by
		/// a recipe (no user unit, idUser 0) are left to the server's unit list.
		/// </summary>
		protected void Updated()
		{
			foreach (var mat in GetMaterialUnits())
			{
				if (mat.idUser != 0)
				{
					UserData.Unit.RemoveById(mat.idUser);
				}
			}
			foreach (var mat in GetMaterialItems())
			{
				if (mat.userItem != null)
				{
					mat.userItem.Consume(mat.useCount);
				}
			}
			if (IsUpdated())
			{
				UserData.Unit.UpdateUnit(this.unitUpdated);
			}
		}

		//
		// Result (base against updated unit)
		//
		public bool IsLevelUp()
		{
			return IsUpdated() && this.unitBase.level < this.unitUpdated.level;
		}

		public bool IsRankUp()
		{
			return IsUpdated() && this.unitBase.rank < this.unitUpdated.rank;
		}

		public bool IsSpecialSkillUp()
		{
			return IsUpdated() && this.unitBase.special_skill_level < this.unitUpdated.special_skill_level;
		}

		public bool IsSpecialSkillLimitBreak()
		{
			return IsUpdated() && this.unitBase.SpecialSkillLimitBreak < this.unitUpdated.SpecialSkillLimitBreak;
		}

		public virtual bool IsHpUp()
		{
			return IsUpdated() && this.unitBase.GetHp() < this.unitUpdated.GetHp();
		}

		public virtual bool IsAttackUp()
		{
			return IsUpdated() && this.unitBase.GetAttack() < this.unitUpdated.GetAttack();
		}

		public virtual bool IsMoveSpeedUp()
		{
			return IsUpdated() && this.unitBase.GetMoveSpeed() < this.unitUpdated.GetMoveSpeed();
		}

		public virtual bool IsSkillsUpdate()
		{
			return false;
		}
	}
}
