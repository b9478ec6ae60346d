/*
 * Builds a preview of a unit after enhancement without changing the real unit. When the Enhance
 * object is ready, the constructor clones its base unit and applies to the clone the level reached
 * by the total exp, the rank-up count and the special limit-break increase. The Can and Get
 * methods compare this clone with the base. They return false or 0 while no clone exists. The
 * clone's emblems start as copies of the base's emblems and are then merged with limited emblems
 * held by material units that share the base's resource unit id.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate.Enhance
{
	public class EnhanceEstimate
	{
		protected readonly Enhance enhance;
		/// <summary>
		/// Stays null until Emulate succeeds, and IsEmulated depends only on this field.
		/// </summary>
		protected UserRider emulateUnit;

		public EnhanceEstimate( Enhance enhance )
		{
			this.enhance = enhance;
			// When the Enhance is not ready, no clone is built here, so every guarded getter
			// returns false or 0.
			if ( this.enhance.IsReady() ) {
				Emulate();
			}
		}

		public bool IsEmulated()
		{
			return emulateUnit != null;
		}

		public bool CanLevelUp()
		{
			return IsEmulated() && enhance.GetBase().level < emulateUnit.level;
		}

		public bool CanRankUp()
		{
			return IsEmulated() && enhance.GetBase().rank < emulateUnit.rank;
		}

		public bool CanSpecialLimitBreak()
		{
			return IsEmulated() && enhance.GetBase().SpecialSkillLimitBreak < emulateUnit.SpecialSkillLimitBreak;
		}

		public bool MaySpecialSkillUp()
		{
			return IsEmulated() && GetSpecialSkillUpRate() > 0;
		}

		public int GetEnhancedLevel()
		{
			if ( ! IsEmulated() ) { return 0; }
			return emulateUnit.level;
		}

		public int GetEnhancedRank()
		{
			if ( ! IsEmulated() ) { return 0; }
			return emulateUnit.rank;
		}

		public int GetSpecialSkillUpRate()
		{
			if ( ! IsEmulated() ) { return 0; }
			return enhance.CalcSpecialSkillUpRate();
		}

		public int GetEnhancedHp()
		{
			if ( ! IsEmulated() ) { return 0; }
			return emulateUnit.GetHp();
		}

		public int GetEnhancedAttack()
		{
			if ( ! IsEmulated() ) { return 0; }
			return emulateUnit.GetAttack();
		}

		public int GetEnhancedMoveSpeed()
		{
			if ( ! IsEmulated() ) { return 0; }
			return emulateUnit.GetMoveSpeed();
		}

		public List<UserEmblem> GetEnhancedEmblems()
		{
			return emulateUnit.user_emblems.ToList();
		}

		protected void Emulate()
		{
			if ( ! enhance.IsReady() ) {
				UnityEngine.Debug.LogWarning( "Not Ready For Enhance" );
				return;
			}

			UserRider enhanceBase = enhance.GetBase();
			// The level from total exp is capped at the base's max level; for example, exp worth
			// level 45 with a max of 40 gives 40.
			int level = UnityEngine.Mathf.Min( enhanceBase.unit.GetLevelByExp( enhance.CalcTotalExp() ), enhanceBase.GetMaxLevel() );

			// Changes go to a clone so the base unit keeps its current values.
			emulateUnit = enhanceBase.Clone();
			emulateUnit.level = level;
			emulateUnit.rank += enhance.CalcRankUpNum();
			emulateUnit.SpecialSkillLimitBreak += enhance.CalcSpecialLimitBreakUp();

			MigrateLimitedEmblems();
		}

		private void MigrateLimitedEmblems()
		{
			UserRider unit = enhance.GetBase();
			// Each emblem is cloned so that later AddLevel calls change only the preview, and null
			// slots stay null.
			emulateUnit.user_emblems = unit.GetEmblems().Select( emblem => {
				return emblem != null ? emblem.Clone() : null;
			} ).ToArray();

			IEnumerable<ConsumeMaterial> unitMaterials = enhance.GetMaterialUnits().Where(
				materialUnit => materialUnit.IsUnit && unit.resource_unit_id == materialUnit.idResource );
			// With no same-resource unit among the materials, the preview keeps exactly the base's
			// emblems.
			if ( unitMaterials.Count() <= 0 ) { return; }

			// Groups cloned limited emblems from all matching materials by their slot number.
			Dictionary<int,List<UserEmblem>> limitedEmlemDict = new Dictionary<int,List<UserEmblem>>();
			foreach ( UserRider unitMaterial in unitMaterials.Select( materialUnit => materialUnit.userUnit ) ) {
				foreach ( UserEmblem emblem in unitMaterial.GetEmblems().Where(
					matEmblem => matEmblem != null && matEmblem.Emblem.IsLimited() ) ) {
					if ( ! limitedEmlemDict.ContainsKey( emblem.slot_no ) ) {
						limitedEmlemDict[ emblem.slot_no ] = new List<UserEmblem>();
					}
					limitedEmlemDict[ emblem.slot_no ].Add( emblem.Clone() );
				}
			}

			if ( limitedEmlemDict.Count <= 0 ) { return; }

			foreach ( KeyValuePair<int,List<UserEmblem>> limitedEmblems in limitedEmlemDict ) {
				// Slot numbers start at 1, so slot 1 maps to array index 0.
				int index = limitedEmblems.Key - 1;
				UserEmblem targetEmblem = emulateUnit.user_emblems[ index ];

				// An empty slot or one holding a non-limited emblem takes the highest-level
				// limited emblem for that slot; on equal levels the first one found stays, because
				// the comparison is strict.
				if ( targetEmblem == null || ! targetEmblem.Emblem.IsLimited() ) {
					UserEmblem highestEmblem = null;
					foreach (UserEmblem emblem in limitedEmblems.Value) {
						if (highestEmblem == null || highestEmblem.level < emblem.level) {
							highestEmblem = emblem;
						}
					}

					emulateUnit.user_emblems[ index ] = highestEmblem;
				}
				else if(! targetEmblem.IsMaxLevel()) {
					// A limited emblem that is below max level gains one level for each material
					// emblem with the same emblem_id; two matches give AddLevel(2), and different
					// ids in that slot add nothing.
					int addLimitedBreakCount = limitedEmblems.Value.Count(limitedEmblem => targetEmblem.emblem_id == limitedEmblem.emblem_id);
					if (addLimitedBreakCount > 0) {
						targetEmblem.AddLevel(addLimitedBreakCount);
					}
				}
			}
		}
	}
}
