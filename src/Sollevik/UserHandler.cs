/*
 * Turns JSON strings into a User, a user list or an Error, and passes each to a static callback
 * event. Callers subscribe before the response arrives. After delivery, each handler clears the
 * events it used, so a subscription serves a single response. Deserialization exceptions go to the
 * failure event as an Error built from the exception.
 */
using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    public class UserHandler : MonoBehaviour
    {
        /// <summary>
        /// Static, so every UserHandler instance shares the same subscribers.
        /// </summary>
        public static event Action<User> didGetEvent;
        public static event Action<ModelList<User>> didGetListEvent;
        public static event Action<Error> didFailEvent;

        public void DidGet(string json)
        {
            // With no success subscriber, the JSON is not parsed and the failure subscriber stays
            // attached.
            if (didGetEvent == null) return;

            try
            {
                var user = JsonReader.Deserialize<User>(json);
                didGetEvent(user);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); }

            // Cleared even when a failure was reported instead, so the next request must subscribe
            // again.
            didGetEvent = null;
            didFailEvent = null;
        }

        public void DidGetList(string json)
        {
            if (didGetListEvent == null) return;

            try
            {
                var users = JsonReader.Deserialize<ModelList<User>>(json);
                didGetListEvent(users);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); }

            didGetListEvent = null;
            didFailEvent = null;
        }

        public void DidFail(string json)
        {
            // Logs rather than throwing when nobody listens, and leaves the other events attached.
            if (didFailEvent == null)
            {
                Debug.Log("No delegate for DidFail");
                return;
            }

            try
            {
                // If the error JSON itself cannot be parsed, the subscriber still receives an
                // Error wrapping that exception.
                var error = JsonReader.Deserialize<Error>(json);
                didFailEvent(error);
            }
            catch (JsonDeserializationException e) { didFailEvent(new Error(e)); }

            RemoveAllDelegates();
        }

        protected void JsonDeserializationFail(Exception e)
        {
            // Without a failure subscriber the exception is dropped and nothing is cleared here.
            if (didFailEvent == null) return;

            didFailEvent(new Error(e));
            RemoveAllDelegates();
        }

        protected void RemoveAllDelegates()
        {
            didGetEvent = null;
            didGetListEvent = null;
            didFailEvent = null;
        }
    }
}
