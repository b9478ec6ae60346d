/*
 * Reports tutorial and navigation progress to the server and fetches navigation scripts. Each
 * request sends a single integer parameter and stores its typed response in a property once the
 * coroutine ends. Every call passes the same extra Execute arguments, with the final one set to
 * false. The enum overload of RequestDone only converts the step and delegates to the int
 * overload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Core;

namespace App.Service
{
	/// <summary>
	/// チュートリアル
	/// </summary>
	public class TutorialService : ServiceBase
	{
		/// <summary>
		/// チュートリアルが完了したかのレスポンスメッセージ
		/// </summary>
		public ResponseDone ResponseDone{ get; protected set; }

		/// <summary>
		/// 他チュートリアルが完了したかのレスポンスメッセージ
		/// </summary>
		public ResponseNavigationDone ResponseNavigationDone{ get; protected set; }

		/// <summary>
		/// チュートリアルのスクリプトがあるかなどのレスポンスメッセージ
		/// </summary>
		public ResponseNavigationScript ResponseNavigationScript{ get; protected set; }

		public IEnumerator RequestDone(TutorialManager.Step step)
		{
			// The enum's underlying integer is what reaches the server as "step".
			int stepVal = (int)step;
			// The caller resumes only after the int overload has finished and set ResponseDone.
			yield return App.Core.Coroutine.BeginCoroutine (RequestDone (stepVal));
		}

		/// <summary>
		/// チュートリアルが完了したかの問い合わせ＆完了したことを記録
		/// </summary>
		public IEnumerator RequestDone(int step)
		{
			var reqParams = new Dictionary<string, string>();
			// The step goes out as decimal text; step 3, for example, becomes "3".
			reqParams.Add ("step", step.ToString ());
			var client = new HttpClient<ResponseDone> ("tutorial/done");

			// レスポンス待ちの間のブロックはNG
			yield return client.Execute(reqParams,true,true,null,false);
			ResponseDone = client.GetResult ();
		}

		/// <summary>
		/// 他チュートリアルのスクリプトがあるかの問い合わせ
		/// </summary>
		public IEnumerator RequestNavigationScript(TutorialManager.NavigationId naviId)
		{
			var reqParams = new Dictionary<string, string>();
			// The navigation id is sent as its integer value under the key "id".
			reqParams.Add ("id", ((int)naviId).ToString ());
			var client = new HttpClient<ResponseNavigationScript> ("tutorial/loadNavigationScript");

			// レスポンス待ちの間のブロックはNG
			yield return client.Execute(reqParams,true,true,null,false);
			ResponseNavigationScript = client.GetResult ();
		}
		
		/// <summary>
		/// 他チュートリアルが完了したかの問い合わせ＆完了したことを記録
		/// </summary>
		public IEnumerator RequestNavigationDone(TutorialManager.NavigationId naviId)
		{
			var reqParams = new Dictionary<string, string>();
			// Same encoding as RequestNavigationScript, but sent to tutorial/navigationDone.
			reqParams.Add ("id", ((int)naviId).ToString ());
			var client = new HttpClient<ResponseNavigationDone> ("tutorial/navigationDone");

			// レスポンス待ちの間のブロックはNG
			yield return client.Execute(reqParams,true,true,null,false);
			ResponseNavigationDone = client.GetResult ();
		}
	}

	/// <summary>
	/// チュートリアルが完了したかのレスポンスメッセージ
	/// </summary>
	public class ResponseDone : CommonResponse
	{
		public int step;
	}

	/// <summary>
	/// チュートリアルのスクリプトがあるかのレスポンスメッセージ
	/// </summary>
	public class ResponseNavigationScript : CommonResponse
	{
		public string script;
	}

	/// <summary>
	/// 他チュートリアルが完了したかのレスポンスメッセージ
	/// </summary>
	public class ResponseNavigationDone : CommonResponse
	{
		public int step;
	}
}
