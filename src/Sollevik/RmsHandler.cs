using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's realtime messaging replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class RmsHandler : MonoBehaviour
    {
        public static event Action<RmsResult> didJoinToEvent;
        public static event Action<RmsResult> didLeaveFromEvent;
        public static event Action<RmsResult> didRegisterEventEvent;
        public static event Action<Error> didFailEvent;

        public void DidJoinTo(string json)
        {
            if (didJoinToEvent == null) return;

            var callback = didJoinToEvent;
            RmsResult result;
            try
            {
                result = JsonReader.Deserialize<RmsResult>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidLeaveFrom(string json)
        {
            if (didLeaveFromEvent == null) return;

            var callback = didLeaveFromEvent;
            RmsResult result;
            try
            {
                result = JsonReader.Deserialize<RmsResult>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidRegisterEvent(string json)
        {
            if (didRegisterEventEvent == null) return;

            var callback = didRegisterEventEvent;
            RmsResult result;
            try
            {
                result = JsonReader.Deserialize<RmsResult>(json);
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
            didJoinToEvent = null;
            didLeaveFromEvent = null;
            didRegisterEventEvent = null;
            didFailEvent = null;
        }
    }
}
