/*
 * Sends a batch of action logs to the server in one request, serialized together as JSON under a
 * type tag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
namespace App.Service{
    public class ActlogService : ServiceBase
    {
        public const string DownloadProgress = "download::progress";

		public IEnumerator RequestMulti<T>(string type, List<T> logs) where T : class
		{
			var requests = new Dictionary<string, string>();
			requests.Add("type",  type);
			requests.Add("json",  JsonFx.JsonWriter.Serialize(logs));
			var client = new HttpClient<CommonResponse>("actlog/multi");
			// The response is not stored, so callers only learn that the request has finished.
			yield return client.Execute( requests, true, true ) ;
		}
	}
}
