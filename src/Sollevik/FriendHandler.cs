using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's friend replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class FriendHandler : MonoBehaviour
    {
        public static event Action<Friend> didAddEvent;
        public static event Action<Friend> didGetEvent;
        public static event Action<Delete> didRemoveEvent;
        public static event Action<ModelList<Friend>> didGetListEvent;
        public static event Action<Error> didFailEvent;

        public void DidAdd(string json)
        {
            if (didAddEvent == null) return;

            var callback = didAddEvent;
            Friend result;
            try
            {
                result = JsonReader.Deserialize<Friend>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidGet(string json)
        {
            if (didGetEvent == null) return;

            var callback = didGetEvent;
            Friend result;
            try
            {
                result = JsonReader.Deserialize<Friend>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidRemove(string json)
        {
            if (didRemoveEvent == null) return;

            var callback = didRemoveEvent;
            Delete result;
            try
            {
                result = JsonReader.Deserialize<Delete>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidGetList(string json)
        {
            if (didGetListEvent == null) return;

            var callback = didGetListEvent;
            ModelList<Friend> result;
            try
            {
                result = JsonReader.Deserialize<ModelList<Friend>>(json);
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
            didAddEvent = null;
            didGetEvent = null;
            didRemoveEvent = null;
            didGetListEvent = null;
            didFailEvent = null;
        }
    }
}
