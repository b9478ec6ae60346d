/*
 * Collects what one HTTP request needs: URI, method, headers and form body. The constructor stores
 * the flags and derives the method and content type from whether postData is null. It builds the
 * header table once, including the authorization value over postData, and copies postData into the
 * field dictionary. Callers may add more text or binary fields with Add, and the body bytes are
 * rebuilt from those dictionaries on every read of data. ChangeUri rebuilds the headers because
 * the authorization value depends on the URL.
 */
using App.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace App.Service
{
	/// <summary>
	/// HTTPリクエストに利用するパラメーター管理クラス
	/// </summary>
	public class HttpRequestParameter
	{
		/// <summary>
		/// 送信するデータ.
		/// </summary>
		private Dictionary<string, string> postData;

		/// <summary>
		/// HTTPリクエスト用のデータ
		/// </summary>
		private Dictionary<string, string[]> dict;

		/// <summary>
		/// Raw型のHTTPリクエスト用のデータ
		/// </summary>
		private Dictionary<string, RawData> rawDict;

		/// <summary>
		/// HTTPヘッダー
		/// </summary>
		public HttpHeader headers { get; protected set; }

		/// <summary>
		/// URI情報
		/// </summary>
		public HttpUri uri { get; protected set; }

		/// <summary>
		/// URLPath.
		/// </summary>
		public string urlPath { get { return this.uri.urlPath; } }

		/// <summary>
		/// Method.
		/// </summary>
		public string method { get { return this.postData != null ? "POST" : "GET"; } }

		/// <summary>
		/// キャッシュを使用するかどうか.
		/// </summary>
		public bool useCache { get; protected set; }

		/// <summary>
		/// レスポンスがiOSのAPI用のバイナリデータかどうかを保持する
		/// </summary>
		public bool isResponseByteFormat { get; protected set; }

		/// <summary>
		/// 認可が必要か
		/// </summary>
		private bool needOAuth;

		/// <summary>
		/// ContentType.
		/// </summary>
		public string contentType
		{
			// Only requests with post data send a form-urlencoded body; for GET this stays null
			// and GenerateHttpHeader leaves out Content-Type.
			get { return this.postData != null ? "application/x-www-form-urlencoded" : null; }
		}

		/// <summary>
		/// UserAgent
		/// </summary>
		public string userAgent
		{
			get
			{
				return App.Util.UserAgentGen.UserAgent;
			}
		}

		/// <summary>
		/// MasterAPI呼び出し
		/// </summary>
		public bool isUpdateApi
        {
			get;
			private set;
		}

		/// <summary>
		/// 使用中の進行状態Id
		/// </summary>
		public string[] progressIds
        {
			get;
			private set;
		}

		/// <summary>
		/// POSTされるデータ生成
		/// </summary>
		public byte[] data
		{
			get
			{
				var form = this.GenerateForm();
				// The form is built even for GET, but its bytes are returned only when postData
				// was given, so fields added through Add to a GET parameter are not sent.
				return this.postData != null ? form.data : null;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="postData"></param>
		/// <param name="uri"></param>
		/// <param name="needOAuth"></param>
		/// <param name="progressIds">使用している進行状態Id</param>
		/// <param name="useCache"></param>
		/// <param name="isUpdateMaster"></param>
		/// <param name="isResponseByteFormat"></param>
		public HttpRequestParameter(Dictionary<string, string> postData, HttpUri uri, bool needOAuth, string[] progressIds, bool useCache, bool isUpdateMaster, bool isResponseByteFormat)
		{
			this.uri = uri;
			this.needOAuth = needOAuth;
			this.postData = postData;
			this.isUpdateApi = isUpdateMaster;
			this.useCache = useCache;
			this.isResponseByteFormat = isResponseByteFormat;
			this.progressIds = progressIds;

			// Must run after postData and progressIds are assigned, since method and contentType
			// read postData and the header values come from them.
			this.headers = GenerateHttpHeader(
				this.contentType,
				this.userAgent,
				uri.oauthUrlPath,
				this.method,
				postData,
				progressIds,
				needOAuth
			);

			// The dictionaries are filled after the headers are built, so the authorization value
			// covers only the postData passed in here, not values added later through Add.
			this.dict = new Dictionary<string, string[]>();
			this.rawDict = new Dictionary<string, RawData>();
			if (postData != null)
			{
				foreach (var pair in postData)
				{
					this.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// HTTPヘッダー生成
		/// </summary>
		/// <param name="contentType"></param>
		/// <param name="userAgent"></param>
		/// <param name="url"></param>
		/// <param name="httpMethod"></param>
		/// <param name="parameters"></param>
		/// <param name="progressIds"></param>
		/// <param name="needOAuth"></param>
		/// <returns></returns>
		protected static HttpHeader GenerateHttpHeader(string contentType, string userAgent, string url, string httpMethod, Dictionary<string, string> parameters, string[] progressIds, bool needOAuth = false)
		{
			var header = new HttpHeader();
			var config = Core.Core.Config;
			var auth = new App.Core.Auth();
			// With needOAuth the stored token and token secret go into the call; otherwise the
			// same call runs with null token values, so the consumer key and secret are used for
			// every request.
			var acponce = needOAuth ? auth.GenerateAuthorizationHeader(
				new Uri(url),
				config.consumerKey, config.consumerSecret, Cert.OauthToken, Cert.OauthTokenSecret,
				httpMethod, parameters
			) : auth.GenerateAuthorizationHeader(
				new Uri(url),
				config.consumerKey, config.consumerSecret, null, null,
				httpMethod, parameters
			);

			header["X-App-Version"] = App.Util.Versions.App;
			header["X-Master-Version"] = App.Util.Versions.Master.ToString();
			header["X-Master-Server-Version"] = App.Util.Versions.MasterServer.ToString();
			header["X-AB-Version"] = App.Util.Versions.AB.ToString();
			header["X-Device-Status"] = App.Util.DeviceChecker.GetUnsafeDeviceCode().ToString();
			// Request-Id is the UTC tick count when the headers are built; ChangeUri builds new
			// headers and so produces a new value.
			header["Request-Id"] = DateTime.UtcNow.Ticks.ToString();

			if (contentType != null)
			{
				header["Content-Type"] = contentType;
			}
			if (acponce != null)
			{
				header["Authorization"] = acponce;
			}
			if (needOAuth)
			{
				// The session cookie is sent only with requests that need authorization.
				header["Cookie"] = string.Format("_ss={0}", Cert.ApiSessionId);
			}
			if (userAgent != null)
			{
				header["User-Agent"] = userAgent;
			}
			if (progressIds != null && progressIds.Length > 0)
			{
				// Progress ids are joined with commas, e.g. {"3","7"} gives "3,7"; a null or empty
				// array sends no header.
				header["Progress-Ids"] = string.Join(",", progressIds);
			}
			
			return header;
		}

		/// <summary>
		/// URI変更
		/// </summary>
		/// <param name="uri"></param>
		public void ChangeUri(HttpUri uri)
		{
			this.uri = uri;
			this.headers = GenerateHttpHeader(
				this.contentType,
				this.userAgent,
				uri.oauthUrlPath,
				this.method,
				this.postData,
				this.progressIds,
				this.needOAuth
			);
		}

		/// <summary>
		/// 文字列パラメーター追加
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, string value)
		{
			// Dictionary.Add throws ArgumentException on a duplicate key, including a key already
			// copied from postData in the constructor; both text overloads share this table.
			this.dict.Add(key, new[] { value });
		}

		/// <summary>
		/// 文字列配列パラメーター
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, string[] value)
		{
			this.dict.Add(key, value);
		}

		/// <summary>
		/// バイナリーデータを追加
		/// </summary>
		/// <param name="key"></param>
		/// <param name="bytes"></param>
		/// <param name="fileName"></param>
		/// <param name="mimeType"></param>
		public void Add(string key, byte[] bytes, string fileName = null, string mimeType = null)
		{
			// Binary fields live in a separate table, so the same key can exist as both a text
			// field and a binary field.
			this.rawDict.Add(key, new RawData(bytes, fileName, mimeType));
		}

		private class RawData
		{
			public byte[] bytes;
			public string fileName;
			public string mimeType;

			public RawData(byte[] bytes, string fileName, string mimeType)
			{
				this.bytes = bytes;
				this.fileName = fileName;
				this.mimeType = mimeType;
			}
		}

		/// <summary>
		/// wwwフォーム作成
		/// </summary>
		/// <returns></returns>
		private WWWForm GenerateForm()
		{
			var form = new WWWForm();

			if (this.dict.Count > 0)
			{
				foreach (var pair in this.dict)
				{
					foreach (string value in pair.Value)
					{
						// Null entries are sent as empty fields rather than skipped, so the key
						// still reaches the server.
						if (value == null)
							form.AddField(pair.Key, string.Empty);
						else
							form.AddField(pair.Key, value);
					}
				}
			}

			// 追加したデータをformにセット
			foreach (var pair in this.rawDict)
			{
				// Binary parts are appended after all text fields; a null file name and MIME type
				// are passed straight to WWWForm.
				form.AddBinaryData(pair.Key, pair.Value.bytes, pair.Value.fileName, pair.Value.mimeType);
			}

			return form;
		}
	}
}
