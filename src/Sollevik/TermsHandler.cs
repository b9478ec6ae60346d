using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's terms replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class TermsHandler : MonoBehaviour
    {
        public static event Action<Terms> didGetStatusEvent;
        public static event Action<Terms> didAgreeEvent;
        public static event Action<Error> didFailEvent;

        public void DidGetStatus(string json)
        {
            if (didGetStatusEvent == null) return;

            var callback = didGetStatusEvent;
            Terms result;
            try
            {
                result = JsonReader.Deserialize<Terms>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidAgree(string json)
        {
            if (didAgreeEvent == null) return;

            var callback = didAgreeEvent;
            Terms result;
            try
            {
                result = JsonReader.Deserialize<Terms>(json);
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
            didGetStatusEvent = null;
            didAgreeEvent = null;
            didFailEvent = null;
        }
    }
}
