/*
 * Runs special-skill evolution against the server in two requests. RequestSpecialSkillEvolution
 * sends the base unit's id and the evolution item's id to skill/execEvolve.
 * RequestDecideSpecialSkillEvolution then commits through skill/commitEvolve, using parameters
 * that the Evolution object builds for the chosen overwrite flag. Each response is kept in its own
 * property once its coroutine ends.
 */
using System.Collections;
using App.Model.UnitUpdate.SpecialSkill;

namespace App.Service
{
	public class SpecialSkillEvolutionService : ServiceBase
	{
		public ResponseSpecialSkillEvolution ResponseSpecialSkillEvolution { get; protected set; }
		public ResponseSpecialSkillEvolutionDecide ResponseSpecialSkillEvolutionDecide { get; protected set; }

		public IEnumerator RequestSpecialSkillEvolution(Evolution evolution)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add("user_unit_id", evolution.GetBase().id.ToString());
			reqParams.Add("item_id", evolution.GetEvolution().id.ToString());

			var client = new HttpClient<ResponseSpecialSkillEvolution>("skill/execEvolve");
			yield return client.Execute(reqParams);

			ResponseSpecialSkillEvolution = client.GetResult();
		}

		public IEnumerator RequestDecideSpecialSkillEvolution(Evolution evolution, bool isOverwrite)
		{
			var client = new HttpClient<ResponseSpecialSkillEvolutionDecide>("skill/commitEvolve");
			// The Evolution object builds these parameters from isOverwrite; no dictionary is
			// assembled here.
			yield return client.Execute(evolution.GetOverwriteAPIParams(isOverwrite));

			ResponseSpecialSkillEvolutionDecide = client.GetResult();
		}
	}
}
