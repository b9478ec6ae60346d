/*
 * Turns the platform's age verification replies, which arrive as JSON strings, into
 * AgeVerification or Error values and hands each to the static events subscribed for it. The
 * events are static, so every handler instance shares one set of subscribers. Each method first
 * checks its own event and copies it. Success replies are parsed before anything is cleared, and
 * each method clears all events before invoking the copy.
 */
using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's age verification replies: a registered birth month, none registered, or a failure.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class AgeVerificationHandler : MonoBehaviour
    {
        public static event Action<AgeVerification> didVerifyEvent;
        public static event Action didNotVerifyEvent;
        public static event Action<AgeVerification> didRegisterEvent;
        public static event Action<Error> didFailEvent;

        public void DidVerify(string json)
        {
            // With no subscriber for this reply kind, the reply is dropped and every other
            // subscription stays in place.
            if (didVerifyEvent == null) return;

            var callback = didVerifyEvent;
            AgeVerification result;
            try
            {
                result = JsonReader.Deserialize<AgeVerification>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            // Clearing all four events, not just this one, ends the whole pending request. Doing
            // it before the call lets a subscriber subscribe anew from inside its callback.
            RemoveAllDelegates();
            callback(result);
        }

        public void DidNotVerify(string message)
        {
            if (didNotVerifyEvent == null) return;

            var callback = didNotVerifyEvent;
            RemoveAllDelegates();
            callback();
        }

        public void DidRegister(string json)
        {
            if (didRegisterEvent == null) return;

            var callback = didRegisterEvent;
            AgeVerification result;
            try
            {
                result = JsonReader.Deserialize<AgeVerification>(json);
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
            // The callback is already saved and the events cleared, so a failure text that will
            // not parse still arrives, as an Error built from the exception.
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
            didVerifyEvent = null;
            didNotVerifyEvent = null;
            didRegisterEvent = null;
            didFailEvent = null;
        }
    }
}
