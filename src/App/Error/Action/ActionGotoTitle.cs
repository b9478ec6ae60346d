/*
 * Error action that closes every open popup before running the inherited error flow; when its
 * popup is confirmed, it runs GoToTitleRoutine.
 */
using System.Collections;
using UnityEngine;
using App.Core;
using UI.Module;
using Coroutine = App.Core.Coroutine;

namespace App.Error.Action
{
    // タイトル画面へ遷移する
    public class ActionGotoTitle : ErrorAction
    {
        public override IEnumerator Run(App.Service.HttpClient hc)
        {
            Singleton<SceneManager>.Instance.RemovePopupAll();

			// タイトルに戻る
			yield return Coroutine.BeginCoroutine(base.Run(hc));
		}
		
		protected override IEnumerator ErrorPopupConfirm()
		{
            yield return Coroutine.BeginCoroutine(GoToTitleRoutine());
		}
	}
}
