using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using App.Core;
using System.Collections.Generic;
using Networks.Http;
using System;
using SmartBeat;
namespace App.Service
{
	/// <summary>
	/// Typed client that parses the reply body into T and keeps the parsed object in Cache under
	/// the request path.
	/// </summary>
	public class HttpClient<T> : HttpClient where T : class
	{
		public HttpClient(string path) : base(path)
			{}

		T resultObject;
		/// <summary>
		/// Returns the object already parsed, or the cached entry for this path when the server
		/// sent an empty body; otherwise null, so the caller parses RawResult.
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
                    // If the cache holds another type for this path, this cast throws.
                    resultObject = (T)Cache[Path]; // 返ってきたResultがEmptyの時はキャッシュを代入する。
                    return resultObject;
                }
            }

            return null;
        }
		/// <summary>
		/// Error replies are always parsed fresh and never stored, so a failed call cannot replace
		/// a good cached reply for the same path.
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
				// A null RawResult gives a null result instead of an exception.
				resultObject = RawResult != null ? JsonFx.JsonReader.Deserialize<T>( RawResult ) : null;
				// エラーは、記録しない(上書きしない)
				if (!bisError)
				{
					Cache[Path] = resultObject;
				}
			}
			catch (JsonFx.JsonDeserializationException e)
			{
				// Extra crash data is attached before the throw, so the report carries the URL,
				// status and headers of the reply that failed to parse.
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
		/// Parses on a worker thread and polls once per frame until it finishes. A parse failure is
		/// rethrown here as ServiceException. Unlike GetResult, the parsed result is not put in
		/// Cache.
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
				// Set only after resultObject or throwMessage has been assigned.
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

		public YieldInstruction Deserialize()
		{
			return App.Core.Coroutine.BeginCoroutine(DeserializeThread());
		}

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

			// An entry of another type counts as a miss, so the request is sent instead of handing
			// back a wrong-typed object.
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
		/// Empties all of Cache, not only this path's entry.
		/// </summary>
		protected override void ClearCache()
		{
			Cache.Clear();
		}
	}
}
