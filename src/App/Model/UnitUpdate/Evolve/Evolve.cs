
/*
 * Implements evolution on top of UpdateBase. SetBase loads the evolution recipe's materials when
 * the unit can evolve, and CanEvolve also requires enough material and cash. GetEvolvedUnit
 * predicts the result by cloning the base, switching to the evolved unit id and adjusting rank,
 * exp and special skill level. Until a server result is stored, the stat-up checks compare the
 * base with this prediction. Afterwards they defer to UpdateBase. Evolved stores the server's
 * unit, then applies its cash and deck lists.
 */
namespace App.Model.UnitUpdate.Evolve
{
	public class Evolve : UpdateBase
	{
		public Evolve() : base()
		{
		}

		public override UpdateType GetUpdateType()
		{
			return UpdateType.Evolve;
		}

		public override void SetBase( UserRider unit )
		{
			base.SetBase( unit );
			if ( GetBase().unit.CanEvolve() ) {
				SetMaterials( GetBase().unit.GetEvolutionRecipe().GetConsumeMaterials() );
			}
		}

		public bool CanEvolve()
		{
			return HasBase() && GetBase().CanEvolve() && HasEnoughMaterial() && HasEnoughtCash();
		}

		public override int CalcCash()
		{
			if ( ! HasBase() ) { return 0; }
			return GetBase().unit.GetEvolutionRecipe().cost;
		}

		// NOTE: サーバから渡ってくる unit id が現在のものと同じか不明なのでクライアントサーバ上で計算する
		public UserRider GetEvolvedUnit()
		{
			if ( ! IsReady() ) {
				UnityEngine.Debug.LogWarning( "Not Ready for evolve" );
				return null;
			}

			UserRider unit = GetBase();
			Unit evolvedUnit = unit.unit.GetEvolvedUnit();
			// A final evolution sets the rank to the maximum; any other evolution keeps the
			// current rank.
			int rank = unit.unit.IsFinalEvolve() ? UserRider.GetRankMax() : unit.rank;
			UserRider evolveResult = unit.Clone();
			evolveResult.ClearUnitCache();
			evolveResult.unit_id = evolvedUnit.id;
			evolveResult.rank = rank;
			if( unit.unit.exp_growth_id != evolvedUnit.exp_growth_id ) {
				UnityEngine.Debug.LogFormat( "change exp growth id {0} -> {1}", unit.unit.exp_growth_id, evolvedUnit.exp_growth_id );
				// Exp is recomputed from the new growth table at the same level, so that level and
				// exp stay consistent.
				evolveResult.exp = Data.Growth.GetValueByKeys( evolvedUnit.exp_growth_id, evolveResult.level );
			}

			// 進化先にスキルがあって元々のユニットにスキルがなかった場合はLvを１に
			if( evolvedUnit.HasSpecialSkill( unit.SpecialSkillLimitBreak ) ) {
				int specialSkillLevel = unit.special_skill_level;
				// An existing skill level is kept; a level of 0 becomes 1 once the evolved unit
				// has a special skill.
				evolveResult.special_skill_level = specialSkillLevel > 0 ? specialSkillLevel : 1;
			}

			return evolveResult;
		}

		public void Evolved( App.Service.ResponseEvolve response )
		{
			SetUpdated( response.after );
			// A cash mismatch is only logged; the server value is applied below either way.
			if ( response.cash != UserData.OwnUser.cash - CalcCash() ) {
				UnityEngine.Debug.LogWarningFormat( "sell cash mismatch, server = {0}, client = {1}", response.cash, UserData.OwnUser.cash - CalcCash() );
			}
			Updated();

			UserData.OwnUser.cash = response.cash;
			UserData.NotifyChangeOwnUser();

			// decks: 進化素材に使用していた場合、デッキから外れる
			//        進化できず保留にしていても、デッキからは外れる
			if( response.decks != null && response.decks.Count > 0 ) {
				UserData.Deck.UpdateDecks( response.decks );
			}
		}

		public override bool IsHpUp()
		{
			if ( IsUpdated() ) { return base.IsHpUp(); }
			// Each call builds a fresh prediction through GetEvolvedUnit.
			return IsReady() && GetBase().GetHp() < GetEvolvedUnit().GetHp();
		}

		public override bool IsAttackUp()
		{
			if ( IsUpdated() ) { return base.IsAttackUp(); }
			return IsReady() && GetBase().GetAttack() < GetEvolvedUnit().GetAttack();
		}

		public override bool IsMoveSpeedUp()
		{
			if ( IsUpdated() ) { return base.IsMoveSpeedUp(); }
			return IsReady() && GetBase().GetMoveSpeed() < GetEvolvedUnit().GetMoveSpeed();
		}

		public bool IsSkillsUpdate()
		{
			if ( ! IsReady() ) { return false; }

			Unit before = GetBase().unit;
			Unit after = GetEvolvedUnit().unit;

			int limitBreak = GetBase().SpecialSkillLimitBreak;
			// A skill counts as changed when the evolved unit has it and its id differs from the
			// base's, checked at the current limit break for the special skill.
			if( after.HasSpecialSkill( limitBreak ) && before.GetSpecialSkillId( limitBreak ) != after.GetSpecialSkillId( limitBreak ) ) {
				return true;
			}

			if( after.HasAbility() && before.ability_id != after.ability_id ) {
				return true;
			}

			if( after.HasLeaderAbility() && before.leader_ability_id != after.leader_ability_id ) {
				return true;
			}

			return false;
		}
	}
}
