/*
 * Signs the device in on the bridge service, then exchanges the bridge session for an app server
 * certificate. AuthBridge turns the callback-based authorize call into a coroutine by polling a
 * flag each frame, and AuthAppServer posts the session id to cert/index. Both hand their results
 * back through a CoroutineResponse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Core;
using Sollevik;

namespace App.Service
{
    public class AuthService : ServiceBase
    {
        public CertResponse LastAuthInfo { get; protected set; }
        public Session LastBridgeSession { get; protected set; }
        public bool IsLogin { get; protected set; }

        private IAuthorizationService authorizationService = Sollevik.Service.GetService<IAuthorizationService>();

        public IEnumerator AuthBridge(CoroutineResponse<AuthResponse> response)
        {
            var lang = "ja";
            // All three callbacks set this flag, so the wait below ends on success, cancel or
            // error; on cancel response.Value is left unchanged.
            bool isBridegeAuthed = false;
            authorizationService.AuthorizeWithDevice(lang, (Session ss) =>
            {
                response.Value = new AuthResponse{ session = ss};
                isBridegeAuthed = true;
                this.IsLogin = true;
            }, () =>
            {
                isBridegeAuthed = true;
                Debug.LogError("Auth is Canceled");
            }, (Sollevik.Error err) =>
            {
                response.Value = new AuthResponse{ error = err};
                Debug.LogError(err.Message + "\n" + err.Code);
                isBridegeAuthed = true;
            });
            while (!isBridegeAuthed)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        public IEnumerator AuthAppServer(string bridgeSessionId, CoroutineResponse<CertResponse> response, bool isUpdate = false)
        {
            var certParams = new Dictionary<string, string>();
            // _ss is empty on a first login; with isUpdate it becomes "delete_" plus the current
            // API session id, e.g. "delete_abc".
            var ss = string.Empty;
            if (isUpdate)
            {
                ss = string.Format("delete_{0}", Cert.ApiSessionId);
            }
            certParams.Add("session_id", bridgeSessionId);
            // Util.Platform gives "android" on Android builds and "ios" otherwise.
            certParams.Add("_pf", Util.Platform.GetPlatform());
            certParams.Add("_ss", ss);

            var client = new HttpClient<CertResponse>("cert/index");
            yield return client.Execute(certParams, true, false);
            response.Value = client.GetResult();
        }
    }

    public class AuthResponse
    {
        public Session session;
        public Sollevik.Error error;
    }
}
