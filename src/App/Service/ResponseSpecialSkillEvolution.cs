/*
 * Server responses for special skill evolution and its decision; only the evolution response
 * carries cash.
 */
using App.Model;

namespace App.Service
{
	public class ResponseSpecialSkillEvolution : CommonResponse
	{
		public UserRider after;
		public long cash;
	}

	public class ResponseSpecialSkillEvolutionDecide : CommonResponse
	{
		public UserRider after;
	}
}
