using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's application profile replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class AppProfilesHandler : MonoBehaviour
    {
        public static event Action<AppProfile> didGetEvent;
        public static event Action<ModelList<AppProfile>> didGetListEvent;
        public static event Action<AppProfile> didUpdateEvent;
        public static event Action<Error> didFailEvent;

        public void DidGet(string json)
        {
            if (didGetEvent == null) return;

            var callback = didGetEvent;
            AppProfile result;
            try
            {
                result = JsonReader.Deserialize<AppProfile>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidGetList(string json)
        {
            if (didGetListEvent == null) return;

            var callback = didGetListEvent;
            ModelList<AppProfile> result;
            try
            {
                result = JsonReader.Deserialize<ModelList<AppProfile>>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidUpdate(string json)
        {
            if (didUpdateEvent == null) return;

            var callback = didUpdateEvent;
            AppProfile result;
            try
            {
                result = JsonReader.Deserialize<AppProfile>(json);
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
            didGetListEvent = null;
            didUpdateEvent = null;
            didFailEvent = null;
        }
    }
}
