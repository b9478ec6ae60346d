using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's push registration replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class PushHandler : MonoBehaviour
    {
        public static event Action<PushToken> didRegisterEvent;
        public static event Action<Error> didFailEvent;

        public void DidRegister(string json)
        {
            if (didRegisterEvent == null) return;

            var callback = didRegisterEvent;
            PushToken result;
            try
            {
                result = JsonReader.Deserialize<PushToken>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidFail(string json)
        {
            if (didFailEvent == null)
            {
                Debug.Log("No delegate for DidFail");
                return;
            }

            var callback = didFailEvent;
            RemoveAllDelegates();
            try
            {
                callback(JsonReader.Deserialize<Error>(json));
            }
            catch (JsonDeserializationException e) { callback(new Error(e)); }
        }

        protected void JsonDeserializationFail(Exception e)
        {
            if (didFailEvent == null) return;

            var callback = didFailEvent;
            RemoveAllDelegates();
            callback(new Error(e));
        }

        protected void RemoveAllDelegates()
        {
            didRegisterEvent = null;
            didFailEvent = null;
        }
    }
}
