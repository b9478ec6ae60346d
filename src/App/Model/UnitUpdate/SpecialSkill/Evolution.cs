/*
 * Reuses Enhance for special skill evolution, with the cost taken from the SpecialSkillEvolution
 * passed to SetEvorution. Updated applies the evolution response and its cash. UpdatedDecide
 * applies the decision response without a cash change. GetOverwriteAPIParams builds the decision
 * request from the updated unit.
 */
using System.Collections.Generic;
using App.Service;

namespace App.Model.UnitUpdate.SpecialSkill
{
	public class Evolution : Enhance.Enhance
	{
		private SpecialSkillEvolution specialSkillEvorution;

		public Evolution() : base()
		{
		}

		public void SetEvorution( SpecialSkillEvolution evolution )
		{
			specialSkillEvorution = evolution;
		}

		public SpecialSkillEvolution GetEvolution()
		{
			return specialSkillEvorution;
		}

		public override int CalcCash()
		{
			// Without a base or an evolution set, the cost is 0.
			if ( ! HasBase() || specialSkillEvorution == null ) { return 0; }
			return specialSkillEvorution.cost;
		}

		// NOTE: どっちでもうまくいくはずだけど、entityが送られてきた時破損するのか怖いのでクライアント側で計算
		public void Updated( ResponseSpecialSkillEvolution response )
		{
			SetUpdated( response.after );
			if ( response.cash != UserData.OwnUser.cash - CalcCash() ) {
				UnityEngine.Debug.LogWarningFormat( "spcesialskill evolution cash mismatch, server = {0}, client = {1}", response.cash, UserData.OwnUser.cash - CalcCash() );
			}
			Updated();

			// The response's long cash is narrowed to int.
			UserData.OwnUser.cash = (int)response.cash;
			UserData.NotifyChangeOwnUser();
		}

		public void UpdatedDecide( ResponseSpecialSkillEvolutionDecide response )
		{
			SetUpdated( response.after );
			Updated();

			UserData.NotifyChangeOwnUser();
		}

		public Dictionary<string,string> GetOverwriteAPIParams( bool isOverWrite )
		{
			Dictionary<string,string> postData = new Dictionary<string,string>();
			UserRider update = GetUpdated();
			// Before any update is stored, an empty dictionary is returned.
			if ( update != null ) {
				postData.Add( "user_unit_id", update.id.ToString() );
				postData.Add( "evolution_special_skill_candidate_id", update.evolution_special_skill_candidate_id.ToString() );
				postData.Add( "overwrite", isOverWrite ? "1" : "0" );
			}
			return postData;
		}
	}
}
