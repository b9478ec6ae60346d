/*
 * Error action whose popup confirmation runs ClosePopup as a coroutine and waits for it to end.
 */
using System.Collections;
using App.Core;

namespace App.Error.Action
{
    public class ActionReturn : ErrorAction
    {
        public ActionReturn()
        {
        }

        protected override IEnumerator ErrorPopupConfirm()
        {
            yield return Coroutine.BeginCoroutine(ClosePopup());
        }
    }
}
