/*
 * Sends HTTP requests through UnityEngine.WWW on a coroutine of one hidden, persistent singleton
 * component. A request polls the loader each frame, copies its progress into the progress field
 * and gives up after Timeout seconds. A failed attempt raises a retry counter and waits one
 * second, and once the counter reaches RetryCountMax the handler gets an abort response. The
 * handler is called once per request that gets past the null and offline checks. IsLock is true
 * from the start of sending until that handler returns.
 */
using App.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace App.Service
{
	/// <summary>
	/// 通信を行うクラス
	/// </summary>
	class SendWWW : MonoBehaviour
	{
		/// <summary>
		/// リトライ回数最大
		/// </summary>
		const int RetryCountMax = 1;

		/// <summary>
		/// 接続が切れたと判定するまでの時間
		/// </summary>
		const int Timeout = 30;

		/// <summary>
		/// Singleton.
		/// </summary>
		public static SendWWW Instance
		{
			get
			{
				if (mInstance == null)
				{
					// The host GameObject is created on first access and kept across scene loads,
					// so later calls reuse the same component.
					mInstance = new GameObject("SendWWW", typeof(SendWWW)).GetComponent<SendWWW>();
					//非表示にしないと、実機で起動時に生成されるメチャクチャ大きいボタンが表示される
					mInstance.hideFlags = HideFlags.HideAndDontSave;
					DontDestroyOnLoad(mInstance);
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Singleton.
		/// </summary>
		static SendWWW mInstance;

		/// <summary>
		/// 通信容量.
		/// </summary>
		public float progress;

		/// <summary>
		/// 送信ロック中かどうか
		/// </summary>
		public bool IsLock;

		/// <summary>
		/// 送信
		/// </summary>
		/// <param name="inHttpString"></param>
		/// <param name="inData"></param>
		/// <param name="inHeaders"></param>
		/// <param name="inIsBytes"></param>
		/// <param name="inHandler"></param>
		public void Send(string inHttpString, byte[] inData, Hashtable inHeaders, bool inIsBytes, Action<HttpResponse> inHandler)
		{
			// The request runs asynchronously, so the handler is called later from the coroutine,
			// not before Send returns.
			Core.Coroutine.BeginCoroutine(
				this.SendCoroutine(inHttpString, inData, inHeaders, inIsBytes, inHandler),
				this
			);
		}

		/// <summary>
		/// バイト数表記を調整
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		public string GetSizeBytes(int size)
		{
			string strByte;
			// The thresholds are strict: exactly 1024 bytes prints "(1024)Byte", while 2048 prints
			// "(2.0)KB".
			if (size > (1024 * 1024))
			{
				var MB = size / (1024f * 1024);
				strByte = "(" + MB.ToString("0.0") + ")MB";
			}
			else if (size > 1024)
			{
				var KB = size / 1024f;
				strByte = "(" + KB.ToString("0.0") + ")KB";
			}
			else
			{
				strByte = "(" + size + ")Byte";
			}

			return strByte;
		}

		/// <summary>
		/// 通信コルーチン
		/// </summary>
		/// <param name="inHttpString"></param>
		/// <param name="inData"></param>
		/// <param name="inHeaders"></param>
		/// <param name="inIsBytes"></param>
		/// <param name="inHandler"></param>
		/// <returns></returns>
		public IEnumerator SendCoroutine(string inHttpString, byte[] inData, Hashtable inHeaders, bool inIsBytes, Action<HttpResponse> inHandler)
		{
			// Without a handler nothing is sent and IsLock is not touched.
			if (inHandler == null)
			{
				var format = "ABORT inHandler is Null!!! : URL:" + inHttpString;
				Debug.LogError(format);
				yield break;
			}

			// ネットワークが完全に繋がっていない場合は何もせずに返す
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Debug.LogWarning("NetworkReachability.NotReachable");
				// When offline the handler still gets a ConnectionFailed response, and IsLock is
				// never set.
				inHandler(HttpResponse.ConnectionFailed(inHttpString));
				yield break;
			}

			// ロック
			this.IsLock = true;
			this.progress = 0;

			// Hashtable → Dictionary
			Dictionary<string, string> dict = inHeaders.Keys
				.Cast<object>().ToDictionary(key => (string)key, key => (string)inHeaders[key]);

			var retryCount = 0;
			var waitingTimer = 0f;
			HttpResponse response = null;
			do
			{
				// リトライ間隔
				while (waitingTimer > float.Epsilon)
				{
					// The wait counts down by frame time, so a one-second wait lasts as many
					// frames as that takes.
					waitingTimer -= Time.deltaTime;
					yield return null;
				}

				var duration = 0f;
				using (WWW loader = new WWW(inHttpString, inData, dict))
				{
					while (!loader.isDone && Timeout >= duration)
					{
						duration += Time.deltaTime;
						this.progress = loader.progress;
						yield return null;
					}
					if (loader.isDone)
					{
						if (string.IsNullOrEmpty(loader.error) == false)
						{
							var rHeader = new HttpResponseHeader(loader.responseHeaders);
							// An error that comes with response headers means the server answered,
							// so it is returned as the response; an error without headers counts
							// as a failed attempt.
							if (rHeader.HasHeader)
							{
								response = new HttpResponse(inHttpString, rHeader, loader.text, loader.error, duration,
									loader.bytesDownloaded, null);
							}
							else
							{
								++retryCount;
								waitingTimer = 1;
							}
							Debug.LogWarning(string.Format("<color=red>[{0}]{1}:{2}</color>",
								App.Util.AppTime.Now, inHttpString, loader.error));
						}
						else
						{
							try
							{
								var hHead = new HttpResponseHeader(loader.responseHeaders);
								if (inIsBytes)
								{
									response = new HttpResponse(inHttpString, hHead, null, null, duration,
										loader.bytesDownloaded, loader.bytes);
								}
								else
								{
									// iOSでサーバーからなぜか空文字列が来る不具合対応
									var error = loader.text == string.Empty ? "empty text" : null;
									// An empty text body is reported as a response carrying the
									// error "empty text" instead of a plain success.
									response = new HttpResponse(inHttpString, hHead, loader.text, error, duration,
										loader.bytesDownloaded, null);
								}
							}
							catch
							{
								// If building the response throws, the attempt counts as a failure
								// and waits for a retry.
								++retryCount;
								waitingTimer = 1;
							}
						}
					}
					else
					{
						Debug.LogWarningFormat("Timeout...{0}sec", Timeout);
						++retryCount;
						waitingTimer = 1;
					}

					// リトライ回数を超えていたら接続中断
					if (response == null && retryCount >= RetryCountMax)
					{
						// With RetryCountMax at 1, the first failed attempt already reaches the
						// limit, so the result is ConnectionAbort and no second request is made.
						response = HttpResponse.ConnectionAbort(inHttpString);
					}
				}
			} while (response == null);
			// IsLock is cleared only after the handler returns.
			inHandler(response);
			this.IsLock = false;
		}
	}
}
