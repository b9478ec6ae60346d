/*
 * Error action whose popup confirmation quits the application.
 */
using System.Collections;
using UnityEngine;
using App.Core;

namespace App.Error.Action
{
	public class ActionQuit : ErrorAction
	{
		protected override IEnumerator ErrorPopupConfirm()
		{
			Application.Quit();
            yield break;
        }
	}
}
