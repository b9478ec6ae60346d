using System.Collections.Generic;
using System.Linq;
using App.Model.UnitUpdate;
using UI.Module.Rider.Common;

namespace UI.Module.Rider.SpecialSkillEvolution
{
	/// <summary>
	/// Base picker for special-skill evolution: only riders that some evolution item applies to are
	/// listed.
	/// </summary>
	public class SpecialSkillEvolutionUnitSelectModule : UnitSelectModule
	{
		protected App.Model.UnitUpdate.SpecialSkill.Evolution evolution;

		public void InitializeEvolution(App.Model.UnitUpdate.SpecialSkill.Evolution e)
		{
			evolution = e;
			Initialize();
		}

		protected override List<UnitMaterial> GetUnitMaterialList()
		{
			return base.GetUnitMaterialList()
				.Where(um => um.IsUnit && App.Data.SpecialSkillEvolution.IsEffective(um.unit))
				.ToList();
		}
	}
}
