/*
 * Error action whose popup confirmation opens the URL in App.Core.Cert.StoreUrl and then finishes
 * at once without waiting.
 */
using System.Collections;

namespace App.Error.Action
{
    public class ActionGotoStore : ErrorAction
    {
        public ActionGotoStore()
        {
        }

        protected override IEnumerator ErrorPopupConfirm()
        {
            var url = App.Core.Cert.StoreUrl;
            UnityEngine.Application.OpenURL(url);
            yield break;
        }
    }
}
