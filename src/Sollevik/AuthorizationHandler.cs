/*
 * Turns the platform's sign-in replies into a Session, a bare notice or an Error, and passes each
 * to static events that all handler instances share. A success reply is parsed before anything is
 * cleared. If parsing throws, JsonDeserializationFail sends the Error to the fail subscribers
 * instead and clears everything, or does nothing when there are none.
 */
using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's sign-in replies: a session, a cancel, the account settings page closing, or a failure.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class AuthorizationHandler : MonoBehaviour
    {
        public static event Action<Session> didAuthorizeEvent;
        public static event Action didCancelEvent;
        public static event Action didCloseAccountSettingEvent;
        public static event Action<Error> didFailEvent;

        public void DidAuthorize(string json)
        {
            if (didAuthorizeEvent == null) return;

            // Saving the event first matters: RemoveAllDelegates nulls the field, and the local
            // copy still holds the subscriber list to call.
            var callback = didAuthorizeEvent;
            Session result;
            try
            {
                result = JsonReader.Deserialize<Session>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidCancel(string message)
        {
            if (didCancelEvent == null) return;

            var callback = didCancelEvent;
            RemoveAllDelegates();
            callback();
        }

        /// <summary>
        /// The message text is not read; only the notice reaches the subscribers, and clearing also
        /// drops the sign-in and fail subscribers.
        /// </summary>
        public void DidCloseAccountSetting(string message)
        {
            if (didCloseAccountSettingEvent == null) return;

            var callback = didCloseAccountSettingEvent;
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

        /// <summary>
        /// Reached after parsing a success reply throws JsonDeserializationException; it ends the
        /// request the same way a DidFail reply would, with the exception's Error.
        /// </summary>
        protected void JsonDeserializationFail(Exception e)
        {
            if (didFailEvent == null) return;

            var callback = didFailEvent;
            RemoveAllDelegates();
            callback(new Error(e));
        }

        protected void RemoveAllDelegates()
        {
            didAuthorizeEvent = null;
            didCancelEvent = null;
            didCloseAccountSettingEvent = null;
            didFailEvent = null;
        }
    }
}
