// Game-server stand-in, term service: term/accept and term/bbsaccept, kept per user (user/load's
// term_accepted and termbbs_accepted read them).
using System.Collections.Generic;

namespace GameServerStandIn
{
	public partial class UserState
	{
		public bool TermAccepted;
		public bool TermBbsAccepted;
	}

	public partial class GameServer
	{
		private void RegisterTerm()
		{
			On("term/accept", c => { c.User.TermAccepted = true; return Ok(new Dictionary<string, object> { { "result", true } }); });
			On("term/bbsaccept", c => { c.User.TermBbsAccepted = true; return Ok(new Dictionary<string, object> { { "result", true } }); });
		}
	}
}
