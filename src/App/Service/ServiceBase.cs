using System.Collections.Generic;
using System.Linq;
using App.Util;
using UnityEngine;

namespace App.Service
{
	/// <summary>
	/// Base of the API services. Each service sends its requests through HttpClient and keeps the
	/// last parsed reply in its own properties. SendRequest is the blocking form: it sends the same
	/// request (common parameters, signed headers, the level's domain) and waits for the reply
	/// before it returns, so it is for calls made outside a coroutine.
	/// </summary>
	public abstract class ServiceBase
	{
		protected T SendRequest<T>(string path, Dictionary<string, string> postData) where T : class
		{
			string protocol = Core.Core.Config.IsDomainSSL ? HttpClient.HTTPS_PROTOCOL : HttpClient.HTTP_PROTOCOL;
			if (postData == null)
			{
				postData = new Dictionary<string, string>();
			}
			postData["_pf"] = Platform.GetPlatform();
			postData["_token"] = AppTime.NowTs.ToString();

			var uri = new HttpUri(path, Core.Core.LevelConfig.Domain, protocol, true);
			var param = new HttpRequestParameter(postData, uri, true, null, false, false, false);
			Dictionary<string, string> headers = param.headers.Keys.Cast<object>()
				.ToDictionary(key => (string)key, key => (string)param.headers[key]);

			HttpResponse response;
			using (var www = new WWW(param.urlPath, param.data, headers))
			{
				while (!www.isDone)
				{
					System.Threading.Thread.Sleep(1);
				}
				response = new HttpResponse(param.urlPath, new HttpResponseHeader(www.responseHeaders), www.text, www.error, 0f, www.bytesDownloaded, null);
			}

			// As HttpClient<T>.GetResult: an error reply is parsed too, so its error block is read.
			string text = response.ToString();
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			try
			{
				return JsonFx.JsonReader.Deserialize<T>(text);
			}
			catch (JsonFx.JsonDeserializationException e)
			{
				Debug.LogErrorFormat("invalid json:{0}", text);
				throw new ServiceException(e.Message + "[" + e.Index + "]\n" + text);
			}
		}
	}
}
