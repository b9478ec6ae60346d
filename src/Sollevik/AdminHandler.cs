using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's admin replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class AdminHandler : MonoBehaviour
    {
        public static event Action didDeleteUserEvent;
        public static event Action<Error> didFailEvent;

        public void DidDeleteUser(string message)
        {
            if (didDeleteUserEvent == null) return;

            var callback = didDeleteUserEvent;
            RemoveAllDelegates();
            callback();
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
            didDeleteUserEvent = null;
            didFailEvent = null;
        }
    }
}
