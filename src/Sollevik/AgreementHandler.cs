using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's agreement replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class AgreementHandler : MonoBehaviour
    {
        public static event Action<Agreement> didGetEvent;
        public static event Action<Model> didCloseEvent;
        public static event Action<Error> didFailEvent;

        public void DidGet(string json)
        {
            if (didGetEvent == null) return;

            var callback = didGetEvent;
            Agreement result;
            try
            {
                result = JsonReader.Deserialize<Agreement>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidClose(string json)
        {
            if (didCloseEvent == null) return;

            var callback = didCloseEvent;
            Model result;
            try
            {
                result = JsonReader.Deserialize<Model>(json);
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
            didGetEvent = null;
            didCloseEvent = null;
            didFailEvent = null;
        }
    }
}
