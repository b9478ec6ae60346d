/*
 * Server requests for unit enhancement, evolution, sale and lock state. Enhance and sell take
 * their parameters from the model object's GetAPIParams. Evolve and lock build the dictionary
 * here. Each coroutine stores its typed response in a property after Execute finishes, so read the
 * property only after the coroutine completes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using App;
using App.Model.UnitUpdate;
using App.Model.UnitUpdate.Enhance;

namespace App.Service
{
	public class UnitService : ServiceBase
	{
		public ResponseEnhance ResponseEnhance{ get; protected set; }
		public ResponseEvolve ResponseEvolve{ get; protected set; }
		public ResponseSell ResponseSell{ get; protected set; }
		public ResponseLock ResponseLock{ get; protected set; }

		public IEnumerator RequestEnhance(Enhance enhance)
		{
			var client = new HttpClient<ResponseEnhance>("unit/enhance");
			// The Enhance model builds the request parameters.
			yield return client.Execute(enhance.GetAPIParams());

			this.ResponseEnhance = client.GetResult();
		}

		public IEnumerator RequestEvolve(int unitId)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add("base_id", unitId.ToString());

			var client = new HttpClient<ResponseEvolve>("unit/evolve");
			yield return client.Execute(reqParams);

			this.ResponseEvolve = client.GetResult();
		}

		public IEnumerator RequestSell(Sell sell)
		{
			var client = new HttpClient<ResponseSell>("unit/sell");
			// As with enhance, the Sell model supplies the full parameter set.
			yield return client.Execute(sell.GetAPIParams());

			this.ResponseSell = client.GetResult();
		}

		public IEnumerator RequestLock(long unitId, int isLock)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add("user_unit_id", unitId.ToString());
			// isLock is sent as plain integer text, so 1 becomes "1" and 0 becomes "0".
			reqParams.Add("is_lock", isLock.ToString());

			var client = new HttpClient<ResponseLock>("unit/lock");
			yield return client.Execute(reqParams);

			ResponseLock = client.GetResult();
		}
	}

	/// <summary>
	/// Declares no fields of its own and carries only what CommonResponse provides.
	/// </summary>
	public class ResponseLock : CommonResponse
	{
	}
}
