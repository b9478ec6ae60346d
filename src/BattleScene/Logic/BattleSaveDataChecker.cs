/*
 * Decides from a saved battle record whether a battle request cut off on the previous run must be
 * sent again, and then sends it. CheckRequestState reads the record's suspend data, its access
 * token and the token type. It maps them to a RetryRequestState plus the battle ID, battle token,
 * round offset and key token. Retry uses that state to queue StartRequest, RoundNextRequest or
 * ContinueRequest followed by DeleteKey, or DeleteKey alone. Queued steps run one after another on
 * the BattleSaveDataController instance and share the bError field, so a failed step stops the
 * queue before DeleteKey runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// バトルセーブデータから起動時に通信を再起動する必要があるかチェック
	/// </summary>
	public class BattleSaveDataChecker : IBattleSaveDataReadWriter
	{
		/// <summary>
		/// Result of CheckRequestState. Every state except ResumeOnFile and None makes Retry finish
		/// with a DeleteKey step.
		/// </summary>
		public enum RetryRequestState
		{
			None,			// やり直し不要
			ResumeOnFile,	// 開始時に作ったファイルから復帰
			RetryStartRequest,	// startのリトライが必要
			RetryRoundNextRequest, // round_nextのリトライが必要
			RetryContinue,		// continueのリトライが必要
			RemoveAccessKey,	// アクセスキーの削除
		}

		/// <summary>
		/// Set by any request step that fails. Retry checks it after each queued step and stops at
		/// the first failure. It is cleared at the start of Retry, StartRequest and DeleteKey.
		/// </summary>
		private bool	bError;

		/// <summary>
		/// Returns the recovery state for a saved record and fills the out values that state needs,
		/// read from retryRequestInfo or from the stored start and battle responses. A null record
		/// returns None.
		/// </summary>
		public RetryRequestState CheckRequestState(BattleSaveData data, out long battleId, out string battleToken , out int roundOffset, out string keyToken)
		{
			// These defaults are what None returns. RetryStartRequest overwrites only battleId and
			// keyToken.
			battleId	= 0;
			battleToken = string.Empty;
			roundOffset = 0;
			keyToken	= string.Empty;

			if (data == null)
				return RetryRequestState.None;

			// Without suspend data there is no start response to parse, so only the start call can
			// be retried, and only when an access token is still saved.
			if (data.HasSuspendData()==false)
			{
				// アクセストークンが作成されてきちんと切り替わったタイミングでclearされる
				// そのためアクセストークンが残っていれば、前回失敗している
				if( data.HasAccessToken())
				{
					battleId	= data.retryRequestInfo.battleId;
					keyToken	= data.retryRequestInfo.keyToken;

					return RetryRequestState.RetryStartRequest;
				}
				// なにか流れが壊れている
				else
				{
					Debug.LogError("Save Data exist, but Suspend data and access key is not saved.\n");
					return RetryRequestState.None;
				}
			}

			// Parsed before the token check because every later branch takes battle_token from the
			// stored start response.
			var startData = Singleton<BattleSaveDataController>.Instance.ToResponse<App.Service.ResponseBattleStart>(data.battleInfo.StartResponse);

			// raw_dataのやり取りがやや面倒だとは思う。
			// バトル開始時のセーブ時に全部の情報を詰め込むと、raw_dataのままたまり続け、かなりデータ量が増えてしまう。
			// そのため、rawdataを書いておいて、CheckRequestState()で書き戻したりを行っている。
			if (data.HasAccessToken() )
			{
				switch( data.retryRequestInfo.tokenType )
				{
					// A start token still saved while suspend data exists means only the key
					// removal is left to do.
					case BattleSaveData.RetryRequestInfo.TokenType.BattleStart:
						battleId	= data.retryRequestInfo.battleId;	
						battleToken	= startData.battle_token;
						keyToken	= data.retryRequestInfo.keyToken;
						return RetryRequestState.RemoveAccessKey;

					case BattleSaveData.RetryRequestInfo.TokenType.BattleRoundNext:
						// 成功しているのにkeyが残っているときは消す処理への入り口になる
						if (string.IsNullOrEmpty(data.battleInfo.RoundNextResponse) == false)
						{
							// A stored round_next response alongside the token means the call
							// succeeded, so the offset is passed unchanged and only the key is
							// removed.
							battleId	= data.retryRequestInfo.battleId;	
							battleToken	= startData.battle_token;
							roundOffset	= data.retryRequestInfo.roundOffset;
							keyToken	= data.retryRequestInfo.keyToken;

							return RetryRequestState.RemoveAccessKey;
						}
						else
						// 失敗しているので、やり直し
						{
							battleId	= data.retryRequestInfo.battleId;	
							battleToken	= startData.battle_token;
							// The retry resends the round the token was made for, so the stored
							// offset is stepped back by one: a stored roundOffset of 3 gives 2.
							roundOffset	= data.retryRequestInfo.roundOffset-1;
							keyToken	= data.retryRequestInfo.keyToken;

							return RetryRequestState.RetryRoundNextRequest;
						}

					// A continue token also steps the offset back by one. While bEnabled is false
					// the continue is sent again; once it is set, only the key is removed.
					case BattleSaveData.RetryRequestInfo.TokenType.BattleContinue:
						battleId	= data.retryRequestInfo.battleId;
						battleToken	= startData.battle_token;
						roundOffset	= data.retryRequestInfo.roundOffset-1;
						keyToken	= data.retryRequestInfo.keyToken;

						// コンティニュー後はEnabledが立つので、
						// それ以降は、rountNextと同じ
						if( data.bEnabled == false )
						{
							return RetryRequestState.RetryContinue;
						}
						else
						{
							return RetryRequestState.RemoveAccessKey;
						}

					// Any other token type is logged and treated as nothing to recover.
					default:
						Debug.LogError("Illigal case.");
						return RetryRequestState.None;
				}
			}
			else
			{
				// With no access token nothing was pending, so the battle resumes from the file at
				// its saved round. The ID comes from the stored battle data and there is no key
				// token.
				var battleData = Singleton<BattleSaveDataController>.Instance.ToResponse<App.Model.Battle>(data.battleInfo.battle);

				battleId	= battleData.id;
				battleToken	= startData.battle_token;
				roundOffset	= data.battleInfo.currentRoundNum;
				keyToken	= string.Empty;

				return RetryRequestState.ResumeOnFile;
			}
		}

		/// <summary>
		/// Resends the start call with the controller's retry parameters. It stores the raw
		/// response as the new StartResponse, writes and saves through the controller, then sets
		/// the active deck and AP from the response. A missing battle entry or an error response
		/// sets bError and ends early, which stops Retry before DeleteKey.
		/// </summary>
		private IEnumerator StartRequest( BattleSaveData data )
		{
			Debug.Log("Retry to start API.");

			bError = false;

			if (data == null || string.IsNullOrEmpty(data.battleInfo.battle))
			{
				Debug.LogError("Battle Save data is broken.");
				bError = true;
				yield break;
			}

			var param = null as Dictionary<string, string>;
			Singleton<BattleSaveDataController>.Instance.GetRetryParam(out param);

			var service = new App.Service.BattleService();
			yield return App.Core.Coroutine.BeginCoroutine(service.RequestStart(param), Singleton<BattleSaveDataController>.Instance);

			if (service.ResponseStart == null || service.ResponseStart.IsError)
			{
				Debug.LogError("failed to quest start api.");
				bError = true;
				yield break;
			}

			// 返ってきた結果を保存してリトライ関数でステートを書き戻す
			data.battleInfo.StartResponse = service.LastRawResult;

			Singleton<BattleSaveDataController>.Instance.Write(this);
			Singleton<BattleSaveDataController>.Instance.Save();

			UserData.OwnUser.active_deck = data.battleInfo.deckID;
			UserData.OwnUser.UpdateAP(service.ResponseStart.user_ap, service.ResponseStart.last_ap_date, true, true);
		}

		/// <summary>
		/// Same flow as StartRequest, but for round_next. The raw response goes into
		/// RoundNextResponse, and a non-empty value there later makes CheckRequestState choose
		/// RemoveAccessKey instead of another retry.
		/// </summary>
		private IEnumerator RoundNextRequest ( BattleSaveData data )
		{
			Debug.Log("Retry to round next API.");

			var param = null as Dictionary<string, string>;
			Singleton<BattleSaveDataController>.Instance.GetRetryParam(out param);

			var service = new App.Service.BattleService();
			yield return App.Core.Coroutine.BeginCoroutine(service.RequestRoundNext(param), Singleton<BattleSaveDataController>.Instance);

			if (service.ResponseRoundNext == null || service.ResponseRoundNext.IsError)
			{
				Debug.LogError("failed to round next api.");
				bError = true;
				yield break;
			}

			// 返ってきた結果を保存してリトライ関数でステートを書き戻す
			data.battleInfo.RoundNextResponse = service.LastRawResult;

			Singleton<BattleSaveDataController>.Instance.Write(this);
			Singleton<BattleSaveDataController>.Instance.Save();
		}

		/// <summary>
		/// Resends the continue call. On success it calls the controller's Enable, then updates and
		/// announces the user's coin totals. No raw response is stored.
		/// </summary>
		private IEnumerator ContinueRequest( BattleSaveData data )
		{
			Debug.Log("Retry to continue API.");

			var param = null as Dictionary<string, string>;
			Singleton<BattleSaveDataController>.Instance.GetRetryParam(out param);

			var service = new App.Service.BattleService();
			yield return App.Core.Coroutine.BeginCoroutine(service.RequestContinue(param), Singleton<BattleSaveDataController>.Instance);

			if (service.ResponseBattleContinue == null || service.ResponseBattleContinue.IsError)
			{
				Debug.LogError("failed to round next api.");
				bError = true;
				yield break;
			}

			Singleton<BattleSaveDataController>.Instance.Enable();
			UserData.OwnUser.UpdateCoins(service.ResponseBattleContinue.coin, service.ResponseBattleContinue.free_coin, service.ResponseBattleContinue.pay_coin);
			UserData.NotifyChangeOwnUser();
		}

		/// <summary>
		/// Asks the controller to end the transaction with a new service. A missing or error
		/// response sets bError.
		/// </summary>
		private IEnumerator DeleteKey()
		{
			Debug.Log("Retry to end transacion API.");

			bError = false;

			var service = new App.Service.BattleService();
			yield return Singleton<BattleSaveDataController>.Instance.RequestEndTransaction(service);

			if (service.ResponseEndTransaction == null || service.ResponseEndTransaction.IsError )
			{
				bError = true;
				yield break;
			}
		}

		/// <summary>
		/// Builds the step queue for the state from CheckRequestState and runs the steps in order,
		/// each started through App.Core.Coroutine.BeginCoroutine on the controller instance. Each
		/// resend step is queued ahead of DeleteKey, so DeleteKey runs only after the resent
		/// request succeeded.
		/// </summary>
		public IEnumerator Retry(BattleSaveData data)
		{
			var battleId	= 0L;
			var battleToken = string.Empty;
			var roundOffset = 0;
			var keyToken	= string.Empty;
			var requestQueue = new Queue<IEnumerator>();
			var reqState = CheckRequestState(data, out battleId, out battleToken , out roundOffset, out keyToken );

			bError = false;

			switch( reqState )
			{
				// startのリトライおよび、アクセストークンの削除が必要
				case RetryRequestState.RetryStartRequest:
					requestQueue.Enqueue(StartRequest(data));
					requestQueue.Enqueue(DeleteKey());
					break;
				// round_nextのリトライおよび、アクセストークンの削除が必要
				case RetryRequestState.RetryRoundNextRequest:
					requestQueue.Enqueue(RoundNextRequest(data));
					requestQueue.Enqueue(DeleteKey());
					break;
				// continueのリトライおよび、アクセストークンの削除が必要
				case RetryRequestState.RetryContinue:
					requestQueue.Enqueue(ContinueRequest(data));
					requestQueue.Enqueue(DeleteKey());
					break;
				case RetryRequestState.RemoveAccessKey:
					requestQueue.Enqueue(DeleteKey());
					break;
				// ファイルに保存された進捗状況によって復帰してそのまま通信を始める
				case RetryRequestState.ResumeOnFile:
					// ResumeOnFile needs no request here, so the queue stays empty and the
					// coroutine ends.
					break;
				// なにもしない
				case RetryRequestState.None:
				default:
					// do nothing.
					yield break;
			}
		
			while( requestQueue.Count > 0 ) 
			{
				var	request = requestQueue.Dequeue();
				yield return App.Core.Coroutine.BeginCoroutine(request, Singleton<BattleSaveDataController>.Instance);
				// Stops at the first failure, so later steps, including DeleteKey, do not run.
				if( bError )
				{
					yield break;
				}
			}

			yield break;
		}

		/// <summary>
		/// The interface methods do no work and report success.
		/// </summary>
		public bool Read( BattleSaveData data )
		{
			return true;
		}
		public bool Write( BattleSaveData data )
		{
			return true;
		}
	}
}
