/*
 * Sends term acceptance requests. Both coroutines write the same ResponseAccept property, so it
 * reflects whichever request finished last.
 */
using System.Collections;

namespace App.Service
{
	public class TermService : ServiceBase
	{
		public ResponseAccept ResponseAccept { get; protected set; }

		public IEnumerator RequestAccept() {
			var client = new HttpClient<ResponseAccept>("term/accept");
			yield return client.Execute ();
			ResponseAccept = client.GetResult ();
		}

		public IEnumerator RequestBbsAccept() {
			var client = new HttpClient<ResponseAccept>("term/bbsaccept");
			yield return client.Execute ();
			ResponseAccept = client.GetResult ();
		}

	}

	public class ResponseAccept : CommonResponse
	{
		public bool result;
	}
}
