/*
 * Base for coroutine-driven API calls. Execute and ExecuteForUpdateApi take the protocol and
 * domain from the core config, build the post data and start ExecuteRoutine. ExecuteRoutine waits
 * for the SendWWW lock, sends the request and passes the HttpResponse to OnSuccess or OnError,
 * which store RawResult. HttpClient<T> then turns RawResult into T with JsonFx, either inside the
 * calling coroutine (GetResult) or on a worker task (Deserialize). The static Cache and Expire
 * dictionaries are keyed by path and shared by all clients, so a cached, unexpired result lets a
 * later useCache request skip the network. ExecuteRetry needs a prior Execute, because it replays
 * the stored ExecuteCache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using App.Core;
using App.Util;
using Coroutine = App.Core.Coroutine;

namespace App.Service
{
	public abstract class HttpClient
	{
		public const string HTTP_PROTOCOL =  "http";
		public const string HTTPS_PROTOCOL = "https";
		
		public string RawResult { get; protected set; }
		
		/// <summary>
		/// Expiry time per request path, shared by every instance; HasExpired compares it with each
		/// client's creation time.
		/// </summary>
		protected static Dictionary<string, DateTime> Expire = new Dictionary<string, DateTime>();
		/// <summary>
		/// Deserialized results keyed by request path and shared by clients of any result type, so
		/// HasCache in HttpClient&lt;T&gt; checks the stored object's type.
		/// </summary>
		protected static Dictionary<string, object> Cache = new Dictionary<string, object>();
		
		public static int ImageVersion = 0;
		
		/// <summary>
		/// Reset to null at the start of every send and set by the send callback, so it stays null
		/// when the cache path is taken.
		/// </summary>
		public HttpResponse response = null;
		
		/// <summary>
		/// Arguments of the last Execute call, replayed by ExecuteRetry; null until Execute runs.
		/// </summary>
		protected ExecuteCache executeCache = null;
		

		public readonly string Path;
		/// <summary>
		/// HasExpired compares this creation time, not the current time, with the stored expiry, so
		/// an old instance still sees an entry as fresh if it had not expired when the instance was
		/// built.
		/// </summary>
		private readonly DateTime createdTime;

		protected HttpClient(string path)
		{
			Path = path;
			createdTime = AppTime.Now;
		}

#region api_master_version
		/// <summary>
		/// A stored version of 0 (the default for a missing key) always needs an update. Otherwise
		/// it compares with the pending version: cached 3 and next 4 gives true, cached 3 and next
		/// 3 gives false, and a missing next (0) against cached 3 gives true.
		/// </summary>
		public static bool NeedUpdateMasterCache()
		{
			int cachedVersion = GetClientMasterApiVersion();
			if(cachedVersion == 0)
			{
				return true;
			}
			int nextVersion = GetNextClientMasterApiVersion();
			return nextVersion != cachedVersion;
		}

		public static int GetClientMasterApiVersion()
		{
			return PlayerPrefs.GetInt("api_master_version", 0);
		}
		
		public static void SetClientMasterApiVersion(int value)
		{
			PlayerPrefs.SetInt("api_master_version", value);
		}
		
		public static void SetNextClientMasterApiVersion(int value)
		{
			PlayerPrefs.SetInt("next_api_master_version", value);
		}

		public static int GetNextClientMasterApiVersion()
		{
			return PlayerPrefs.GetInt("next_api_master_version", 0);
		}
		
		/// <summary>
		/// After deletion, GetNextClientMasterApiVersion returns 0, which differs from any stored
		/// nonzero version.
		/// </summary>
		public static void ClearNextClientMasterApiVersion()
		{
			PlayerPrefs.DeleteKey("next_api_master_version");
		}
#endregion


		#region static util methods
		public static Dictionary<string, string> CreateListedPostData<T>(string key, T[] list, string indexFormat = "", int startIndex = 0)
		{
			return AddListedPostData<T>(null, key, list, indexFormat, startIndex);
		}
		
		public static Dictionary<string, string> CreateListedPostDataIndexSafe<T>(string key, T[] list)
		{
			// ":D3" pads indices to three digits, so key "ids" with list {5, 7} yields ids[000]=5
			// and ids[001]=7.
			return CreateListedPostData<T>(key, list, ":D3", 0);
		}
		
		public static Dictionary<string, string> CreateDictionaryPostData<TKey, TValue>(string key, Dictionary<TKey, TValue> dict)
		{
			return AddDictionaryPostData<TKey, TValue>(null, key, dict);
		}
		
		
		/// <summary>
		/// Copies postData, or starts empty, so the caller's dictionary is left as is. It then adds
		/// key[i] for i from startIndex; startIndex 1 with two items gives key[1] and key[2]. Add
		/// throws if a generated key already exists. Each element is stored with ToString.
		/// </summary>
		public static Dictionary<string, string> AddListedPostData<T>(Dictionary<string, string> postData, string key, T[] list, string indexFormat = "", int startIndex = 0)
		{
			var postList = postData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(postData);
			
			// indexFormat goes inside the second placeholder, so ":D3" gives "{0}[{1:D3}]".
			string format = "{0}[{1" + indexFormat + "}]";
			
			for(int i=startIndex; i<list.Length+startIndex; i++)
			{
				postList.Add(string.Format(format, key, i), list[i-startIndex].ToString());
			}
			
			return postList;
		}

		public static Dictionary<string, string> AddListedPostDataIndexSafe<T>(Dictionary<string, string> postData,  string key, T[] list)
		{
			return AddListedPostData<T>(postData, key, list, ":D3", 0);
		}
		
		/// <summary>
		/// Same copying rule as AddListedPostData; each entry becomes key[dictKey] =
		/// value.ToString(), and a key already present in postData makes Add throw.
		/// </summary>
		public static Dictionary<string, string> AddDictionaryPostData<TKey, TValue>(Dictionary<string, string> postData, string key, Dictionary<TKey, TValue> dict)
		{
			var postList = postData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(postData);
			string format = key + "[{0}]";

			foreach(var kv in dict)
			{
				string k = string.Format(format, kv.Key);
				postList.Add(k, kv.Value.ToString());
			}
			
			return postList;
		}
		#endregion

		/// <summary>
		/// Snapshot of Execute's arguments, kept so ExecuteRetry can resend the same request.
		/// </summary>
		protected class ExecuteCache
		{
			public string domain;
			public Dictionary<string, string> postData;
			public bool useCache;
			public bool needOauth;
			public string protocol;
			public bool isIndicator;

			public ExecuteCache(string d, Dictionary<string, string> pd, bool uc, bool nOAuth, string p, bool isIndi)
			{
				domain = d;
				postData = pd;
				useCache = uc;
				needOauth = nOAuth;
				protocol = p;
				isIndicator = isIndi;
			}
		}
		
		/// <summary>
		/// The protocol comes from the config's SSL flag when it is null or empty. With needOauth,
		/// common params are merged into postData and _token is set to the current timestamp; if a
		/// dictionary was passed in, that dictionary itself receives these entries.
		/// </summary>
		public YieldInstruction Execute(Dictionary<string, string> postData = null, bool useCache = true, bool needOauth = true, string protocol = null, bool isIndicator = true)
		{
			AppConfig config = Core.Core.Config;
		   	LevelConfig levelConfig = Core.Core.LevelConfig;
			
			if(string.IsNullOrEmpty(protocol))
				protocol = config.IsDomainSSL ? HTTPS_PROTOCOL : HTTP_PROTOCOL;
			
			if(needOauth)
			{
				postData = TryAddCommonParams(postData);
				postData["_token"] = AppTime.NowTs.ToString();
			}
			
			string domain = levelConfig.Domain;

			// Stored before the send starts. ExecuteRetry only reapplies the common params, so the
			// retry keeps this call's _token.
			executeCache = new ExecuteCache(domain, postData, useCache, needOauth, protocol, isIndicator);
			            
			return Coroutine.BeginCoroutine(ExecuteRoutine(postData, needOauth, domain, protocol, useCache, isUpdateApi:false, isBytes:false, isIndicator:isIndicator));
		}

		/// <summary>
		/// Logs and ends when Execute has not run. _pf is reapplied whatever needOauth was. isRetry
		/// true makes ExecuteRoutine skip CoroutineCommonResponseSequence.
		/// </summary>
		public IEnumerator ExecuteRetry()
		{
			if(executeCache == null)
			{
				Debug.LogError("executeCache not found");
				yield break;
			}
			
			var postData = TryAddCommonParams(executeCache.postData);

			yield return Coroutine.BeginCoroutine(ExecuteRoutine(postData, executeCache.needOauth, executeCache.domain, executeCache.protocol, executeCache.useCache, isUpdateApi:false, isBytes:false, isIndicator:executeCache.isIndicator, isRetry:true));
		}


		/// <summary>
		/// Writes into and returns the given dictionary, or a new one for null; each common
		/// parameter overwrites any existing value under the same key. The only common parameter is
		/// _pf from Platform.GetPlatform().
		/// </summary>
		protected Dictionary<string, string> TryAddCommonParams(Dictionary<string, string> postData)
		{
			if(postData == null)
			{
				postData = new Dictionary<string, string>();
			}
			
			var commonParams = new Dictionary<string, string>();
			commonParams.Add("_pf", Platform.GetPlatform());
			
			foreach(var kv in commonParams)
			{
				if(postData.ContainsKey(kv.Key))
				{
					postData[kv.Key] = kv.Value;
				}
				else
				{
					postData.Add(kv.Key, kv.Value);
				}
			}
			
			return postData;
		}

		/// <summary>
		/// Unlike Execute: the protocol defaults only when null, so an empty string is kept; no
		/// common params or _token are added; the cache is never used; no ExecuteCache is stored;
		/// and the indicator is always on.
		/// </summary>
		public YieldInstruction ExecuteForUpdateApi(Dictionary<string, string> postData = null, bool needOauth = true, string protocol = null)
		{
			AppConfig config = Core.Core.Config;
		   	LevelConfig levelConfig = Core.Core.LevelConfig;
			
		   	if(protocol == null)
		   		protocol = config.IsDomainSSL ? HTTPS_PROTOCOL : HTTP_PROTOCOL;
			
			string domain = levelConfig.Domain;
			
			return Coroutine.BeginCoroutine(ExecuteRoutine(postData, needOauth, domain, protocol, useCache:false, isUpdateApi:true, isBytes:false, isIndicator:true));
		}
		
		/// <summary>
		/// Builds the URI and a request parameter carrying the HttpProgress.CompletedProgressIds as
		/// strings, then hands off to the parameter-based overload.
		/// </summary>
		public IEnumerator ExecuteRoutine(Dictionary<string, string> postData, bool needOAuth, string domain, string protocol, bool useCache, bool isUpdateApi, bool isBytes, bool isIndicator, bool isRetry = false)
		{
			string path = Path;
			
			HttpUri uri = new HttpUri(path, domain, protocol, needOAuth);
			string[] completedProgressIds = HttpProgress.CompletedProgressIds.Select(p=>p.ToString()).ToArray();
			
			HttpRequestParameter param = new HttpRequestParameter(postData, uri, needOAuth, completedProgressIds, useCache, isUpdateApi, isBytes);
			
			yield return Coroutine.BeginCoroutine(ExecuteRoutine(param, isIndicator, isRetry));
		}
		
		public IEnumerator ExecuteRoutine(HttpRequestParameter param, bool isIndicator, bool isRetry = false)
		{
			response = null;

			// Kept in a variable so that the same enumerator can be stopped after a cache hit or a
			// response.
			IEnumerator showLoadingCoroutine = ShowLoadingMeter();
			if(isIndicator)
			{
				Coroutine.BeginCoroutine(showLoadingCoroutine);
			}			
			
			var urlPath = param.urlPath;
			
			// A cache hit ends the routine without sending. response stays null and the common
			// response hook is skipped. For a new instance RawResult is still null, so TryGetCache
			// falls through to Cache[Path].
			if(param.useCache && CanUseCache())
			{
				Coroutine.StopCoroutine(showLoadingCoroutine);
				HideLoadingMeter();
				yield break;
			}
			
			// Polls once per frame until SendWWW is unlocked.
			while(SendWWW.Instance.IsLock)
				yield return null;
			
			bool isDone = false;
			// The callback records the response, dispatches on isError to OnSuccess or OnError and
			// then sets isDone, which the loop below checks at each end of frame.
			SendWWW.Instance.Send(urlPath, param.data, param.headers, param.isResponseByteFormat, (HttpResponse _response)=>{
				response = _response;
				if(!response.isError)
				{
					OnSuccess(response);
				}
				else
				{
					OnError(response);
				}
				isDone = true;
			});
			
			while(!isDone)
				yield return new WaitForEndOfFrame();
			
			Coroutine.StopCoroutine(showLoadingCoroutine);
			HideLoadingMeter();
			
			// Runs after the meter is hidden, for every non-retry request that reached the
			// network, whether it failed or not.
			if(CoroutineCommonResponseSequence != null && isRetry == false)
				yield return Coroutine.BeginCoroutine(CoroutineCommonResponseSequence(this));
		}
		
		/// <summary>
		/// While this is 0, ShowLoadingMeter skips its WaitForSeconds and shows the meter at once.
		/// </summary>
		static readonly float showLoadingWaitTime = 0f;
		/// <summary>
		/// Per instance: blocks a second show until HideLoadingMeter clears it.
		/// </summary>
		bool isViewingLoadMeter = false;
		
		IEnumerator ShowLoadingMeter()
		{
			if(isViewingLoadMeter) yield break;
			
			if(showLoadingWaitTime > 0f)
				yield return new WaitForSeconds(showLoadingWaitTime);
			
			isViewingLoadMeter = true;
			Singleton<SceneManager>.Instance.ShowLoadingMeter();
		}
		
		/// <summary>
		/// Called after every request, including ones sent with isIndicator false.
		/// </summary>
		void HideLoadingMeter()
		{
			Singleton<SceneManager>.Instance.HideLoadingMeter();
			isViewingLoadMeter = false;
		}

		/// <summary>
		/// Stores the response text, or the decoded bytes when present, as RawResult for later
		/// deserialization.
		/// </summary>
		protected virtual void OnSuccess(HttpResponse response)
		{
			RawResult = response.ToString();
		}
		
		protected virtual void OnError(HttpResponse response)
		{
			RawResult = response.ToString();
		}

		/// <summary>
		/// True only when a usable object of this type is cached for Path and an expiry exists that
		/// is not before this instance's creation. With no expiry entry, HasExpired returns true,
		/// so a cache hit also needs SetExpireAt.
		/// </summary>
		public bool CanUseCache()
		{
			return HasCache(Path) && !HasExpired(Path);
		}

		/// <summary>
		/// Iterates over a copy of the keys so entries can be removed during the loop. Removes
		/// every entry whose object is a T or a subclass of T, and leaves Expire unchanged.
		/// </summary>
		public static void ClearCache<T>() where T : class
		{
			foreach(var c in Cache.Keys.ToArray())
			{
				if(Cache[c] is T)
				{
					Cache.Remove(c);
				}
			}
		}
		
		public static void ClearAllCache()
		{
			Cache.Clear();
			Expire.Clear();
		}

		protected abstract bool HasCache(string path);
		protected abstract void ClearCache();
		
		protected void SetExpireAt(string path, DateTime expireAt)
		{
			Expire[path] = expireAt;
		}
		
		protected void ClearExpireAt(string path)
		{
			Expire.Remove(path);
		}

		/// <summary>
		/// A missing expiry counts as expired. With expireAt 12:00, an instance created 11:59 is
		/// not expired, while one created 12:01 is.
		/// </summary>
		protected bool HasExpired(string path)
		{
			DateTime expireAt;
			return !Expire.TryGetValue(path, out expireAt) || createdTime > expireAt;
		}
#region common
		/// <summary>
		/// Static hook run after each non-retry network response; one assignment applies to every
		/// client.
		/// </summary>
		public static Func<HttpClient, IEnumerator> CoroutineCommonResponseSequence;
#endregion

	}

	/// <summary>
	/// Adds typed results: resultObject keeps the deserialized T for this instance, while the
	/// shared Cache keeps it per path.
	/// </summary>
	public class HttpClient<T> : HttpClient where T : class
	{
		public HttpClient(string path) : base(path)
			{}

		T resultObject;
		/// <summary>
		/// Returns the kept object first. Otherwise, only when RawResult is null or empty, as after
		/// a cache hit, it reads Cache[Path] and keeps it. The indexer throws when Path has no
		/// entry.
		/// </summary>
		public T TryGetCache()
        {
            if (resultObject != null)
            {
                return resultObject;
            }
            else
            {
                if (string.IsNullOrEmpty(RawResult))
                {
                    resultObject = (T)Cache[Path]; // 返ってきたResultがEmptyの時はキャッシュを代入する。
                    return resultObject;
                }
            }

            return null;
        }
		/// <summary>
		/// For a non-error response, a kept or cached object is returned first. Otherwise RawResult
		/// is deserialized (null gives null) and stored in Cache[Path] only when the response is
		/// not an error. On a JsonFx failure, the URL, status and headers go to SmartBeat as extra
		/// data, the body is logged and a ServiceException is thrown with the message, index, stack
		/// and body.
		/// </summary>
		public T GetResult()
		{
			// レスポンスがerrorならば、解析だけ実行する。
			bool bisError = response != null && response.isError;
			if (!bisError)
			{
				// エラーで無い時のみ、Nullチェックを実施する。
				T result = TryGetCache();
				if (result != null)
				{
					return result;
				}
			}
			
			try
			{
				resultObject = RawResult != null ? JsonFx.JsonReader.Deserialize<T>( RawResult ) : null;
				// エラーは、記録しない(上書きしない)
				if (!bisError)
				{
					Cache[Path] = resultObject;
				}
			}
			catch (JsonFx.JsonDeserializationException e)
			{
				SmartBeat.SmartBeat.addExtraData("ErrorUrl" , this.response.url);
				SmartBeat.SmartBeat.addExtraData("ErrorStatusCode" ,
					this.response.header.StatusNumber.ToString()
				);
				
				StringBuilder logBuilder = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in this.response.header.HeaderDict)
				{
					logBuilder.Append(pair.Key).Append(" : ").AppendLine(pair.Value);
				}
				SmartBeat.SmartBeat.addExtraData("ErrorHeader" , logBuilder.ToString());
				
				Debug.LogErrorFormat("invalid json:{0}", RawResult) ;
				throw new ServiceException( e.Message + "[" + e.Index + "]\n" + e.StackTrace + "\n" + RawResult );
			}

			return resultObject;
		}

		/// <summary>
		/// Runs JsonFx on a U3D task and yields each frame until the worker sets isDone. Worker
		/// exceptions are rethrown here as a ServiceException carrying only the message. The result
		/// goes to resultObject but is not written to Cache.
		/// </summary>
		public IEnumerator DeserializeThread() 
		{
			var result = TryGetCache();
			if (result != null)
			{
				yield break;
			}
			float time = 0.0f;
			bool isDone = false;
			var throwMessage = string.Empty;
			U3D.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					resultObject = JsonFx.JsonReader.Deserialize<T>(RawResult);
				}
				catch (System.Exception e)
				{
					throwMessage = e.Message;
				}
				isDone = true;
			});

			while (isDone == false)
			{
				time += Time.deltaTime;
				yield return null;
			}
			if (!string.IsNullOrEmpty(throwMessage))
			{
				throw new ServiceException(throwMessage);
			}
		}

		/// <summary>
		/// Lets callers yield on the worker deserialization; once it finishes, GetResult returns
		/// resultObject for a non-error response.
		/// </summary>
		public YieldInstruction Deserialize()
		{
			return App.Core.Coroutine.BeginCoroutine(DeserializeThread());
		}

		/// <summary>
		/// A missing or null entry counts as absent. An entry of another type logs a warning and
		/// also counts as absent, so the request goes to the network.
		/// </summary>
		protected override bool HasCache(string path)
		{
			object ret;
			if (!Cache.TryGetValue(path, out ret))
			{
				return false;
			}
			if (ret == null)
			{
				return false;
			}

			var cast = ret as T;
			if (cast != null)
			{
				return true;
			}
			else
			{
				Debug.LogWarning( path + " の要求された型" + typeof (T) + "がキャッシュの型" + ret.GetType() + "と一致しません。" );
				return false;
			}
		}
		/// <summary>
		/// Clears the whole shared Cache, not just the entries of T, and leaves Expire unchanged.
		/// </summary>
		protected override void ClearCache()
		{
			Cache.Clear();
		}
	}
}
