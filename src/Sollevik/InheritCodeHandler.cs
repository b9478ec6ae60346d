/*
 * Turns the platform's transfer code replies into InheritCode or Error values for the static
 * events shared by all handler instances. Creating a code and resetting its password both answer
 * with an InheritCode, each on its own event, so a subscriber must pick the event that matches its
 * request. Any delivered reply clears all three events before its callback runs.
 */
using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's transfer code replies: a created code, a code with a new password,
    /// or a failure. Each reply goes to the subscribers of the pending request, which are dropped
    /// once it has run.
    /// </summary>
    public class InheritCodeHandler : MonoBehaviour
    {
        public static event Action<InheritCode> didCreateWithPasswordEvent;
        public static event Action<InheritCode> didResetPasswordEvent;
        public static event Action<Error> didFailEvent;

        public void DidCreateWithPassword(string json)
        {
            if (didCreateWithPasswordEvent == null) return;

            var callback = didCreateWithPasswordEvent;
            InheritCode result;
            try
            {
                result = JsonReader.Deserialize<InheritCode>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidResetPassword(string json)
        {
            if (didResetPasswordEvent == null) return;

            var callback = didResetPasswordEvent;
            InheritCode result;
            try
            {
                result = JsonReader.Deserialize<InheritCode>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidFail(string json)
        {
            // With no fail subscriber, the failure is only logged, and any create or reset
            // subscribers stay for a later reply.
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
            // With no fail subscriber, a parse error is dropped without clearing, so the success
            // subscribers keep waiting for a later reply.
            if (didFailEvent == null) return;

            var callback = didFailEvent;
            RemoveAllDelegates();
            callback(new Error(e));
        }

        protected void RemoveAllDelegates()
        {
            // Nulling a static event field works here because the events are declared in this
            // class; outside code can only add or remove handlers.
            didCreateWithPasswordEvent = null;
            didResetPasswordEvent = null;
            didFailEvent = null;
        }
    }
}
