using Sollevik;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Sollevik
{
	public class WebService
	{
		protected IPlatform platform;

		private SdkConfig configSdk;
		private WebConfig configWeb;

		public WebService()
		{
			this.platform = Service.GetService<IPlatform>();
		}

		/// <summary>
		/// Finds or creates the persistent "WebService" object that hosts every request coroutine,
		/// so all instances share it. When the object already exists, it returns the first
		/// MonoBehaviour on it.
		/// </summary>
		protected MonoBehaviour root
		{
			get
			{
				MonoBehaviour behaviour = null;

				GameObject go = GameObject.Find("WebService");
				if (go == null)
				{
					go = new GameObject("WebService");
					GameObject.DontDestroyOnLoad(go);

					go.hideFlags = HideFlags.HideInHierarchy;;

					behaviour = go.AddComponent<CoroutineHost>();
				}
				else
				{
					behaviour = go.GetComponent<MonoBehaviour>();
				}

				return behaviour;
			}
		}

		private class CoroutineHost : MonoBehaviour
		{
		}

		protected SdkConfig ConfigSdk
		{
			get
			{
				if (this.configSdk == null)
				{
					this.configSdk = ConfigUtility.GetSdk();
				}
				return this.configSdk;
			}
		}

		protected WebConfig ConfigWeb
		{
			get
			{
				if (this.configWeb == null)
				{
					this.configWeb = ConfigUtility.GetWeb();
				}
				return this.configWeb;
			}
		}

		/// <summary>
		/// The parameters dictionary is changed in place, because _GetQuerystring adds platform,
		/// app_id, sdkrev, format and country with Add. A dictionary that already holds one of
		/// those keys, such as one reused from an earlier request, makes Add throw.
		/// </summary>
		protected void _Get<T>(string path, Dictionary<string, object> parameters, Action<T> onSuccess, Action<Error> onError)
		{
			Logger.Request(path, parameters);
			Dictionary<string, string> headers = this._GetHeaders();
			string qs = this._GetQuerystring(parameters);
			root.StartCoroutine(this._Send<T>(path + "?" + qs, null, headers, onSuccess, onError));
		}

		/// <summary>
		/// Sends a GET with _method=DELETE, so the server must read that field to treat it as a
		/// delete; _Put does the same with a POST.
		/// </summary>
		protected void _Delete<T>(string path, Dictionary<string, object> parameters, Action<T> onSuccess, Action<Error> onError)
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, object>();
			}
			parameters.Add("_method", "DELETE");
			this._Get<T>(path, parameters, onSuccess, onError);
		}

		protected void _Post<T>(string path, Dictionary<string, object> parameters, Action<T> onSuccess, Action<Error> onError)
		{
			Logger.Request(path, parameters);
			Dictionary<string, string> headers = this._GetHeaders();
			byte[] body = this._GetBody(parameters);
			root.StartCoroutine(this._Send<T>(path, body, headers, onSuccess, onError));
		}

		protected void _Put<T>(string path, Dictionary<string, object> parameters, Action<T> onSuccess, Action<Error> onError)
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, object>();
			}
			parameters.Add("_method", "PUT");
			this._Post<T>(path, parameters, onSuccess, onError);
		}

		protected IEnumerator _Send<T>(string path, byte[] body, Dictionary<string, string> headers, Action<T> onSuccess, Action<Error> onError)
		{
			string apiBaseUrl = string.Empty;

			// Region must be non-null. Any value other than the four listed leaves apiBaseUrl
			// empty, so the request goes to path alone.
			if (ConfigWeb.Region.Equals("jp"))
			{
				apiBaseUrl = "https://api-jp.sandbox.example";
			}
			else if (ConfigWeb.Region.Equals("cn"))
			{
				apiBaseUrl = "https://api-cn.sandbox.example";
			}
			else if (ConfigWeb.Region.Equals("hk"))
			{
				apiBaseUrl = "https://api-hk.sandbox.example";
			}
			else if (ConfigWeb.Region.Equals("kr"))
			{
				apiBaseUrl = "https://api-kr.sandbox.example";
			}

			// WWW sends a GET when body is null and a POST otherwise, which is how _Get and _Post
			// differ.
			WWW www = new WWW(apiBaseUrl + path, body, headers);
			Logger.Log("APIURL", apiBaseUrl + path);

			yield return www;

			if (www.error == null)
			{
				// onSuccess runs inside the try, so an exception it throws is reported to onError
				// in the same way as a JSON parse failure.
				try
				{
					Logger.Log("Response", www.text);
					T result = JsonFx.JsonReader.Deserialize<T>(www.text);
					onSuccess(result);
				}
				catch (Exception e)
				{
					onError(new Error(e));
				}
			}
			else
			{
				Logger.Log("Error", www.error);
				onError(new Error(www));
			}
		}

		protected Dictionary<string, string> _GetHeaders()
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("User-Agent", "Unity Editor");
			headers.Add("Accept", "application/json");
			Session session = this.platform.GetSession();
			if (session != null)
			{
				// The session header is sent only once a session exists; the API key is always
				// sent.
				headers.Add("SOLLEVIK_SESSID", session.SessionId);
			}
			headers.Add("SOLLEVIK_APIKEY", this.ConfigSdk.ApiKey);
			return headers;
		}

		protected string _GetQuerystring(Dictionary<string, object> parameters)
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, object>();
			}
			parameters.Add("platform", this.ConfigWeb.Platform);
			parameters.Add("app_id", this.ConfigSdk.ApplicationId);
			parameters.Add("sdkrev", "1.20.4");
			parameters.Add("format", "json");
			parameters.Add("country", "jp");  // 国情報追加

			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> item in parameters)
			{
				sb.Append(item.Key);
				sb.Append("=");
				sb.Append(Uri.EscapeDataString(Convert.ToString(item.Value)));
				sb.Append("&");
			}
			// The five added pairs make parameters non-empty, so there is always a trailing & to
			// remove; for example, {"q": "a b"} yields q=a%20b among pairs joined by &.
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}

		protected byte[] _GetBody(Dictionary<string, object> parameters)
		{
			string qs = this._GetQuerystring(parameters);
			return Encoding.UTF8.GetBytes(qs);
		}
	}
}
