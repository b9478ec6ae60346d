using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's SNS replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class SnsHandler : MonoBehaviour
    {
        public static event Action<ModelList<UserSNS>> didConnectedProvidersEvent;
        public static event Action<Model> didConnectEvent;
        public static event Action<Delete> didDisconnectEvent;
        public static event Action<UserSNS> didGetInfoEvent;
        public static event Action<Model> didPostEvent;
        public static event Action<Error> didFailEvent;

        public void DidConnectedProviders(string json)
        {
            if (didConnectedProvidersEvent == null) return;

            var callback = didConnectedProvidersEvent;
            ModelList<UserSNS> result;
            try
            {
                result = JsonReader.Deserialize<ModelList<UserSNS>>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidConnect(string json)
        {
            if (didConnectEvent == null) return;

            var callback = didConnectEvent;
            Model result;
            try
            {
                result = JsonReader.Deserialize<Model>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidDisconnect(string json)
        {
            if (didDisconnectEvent == null) return;

            var callback = didDisconnectEvent;
            Delete result;
            try
            {
                result = JsonReader.Deserialize<Delete>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidGetInfo(string json)
        {
            if (didGetInfoEvent == null) return;

            var callback = didGetInfoEvent;
            UserSNS result;
            try
            {
                result = JsonReader.Deserialize<UserSNS>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidPost(string json)
        {
            if (didPostEvent == null) return;

            var callback = didPostEvent;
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
            didConnectedProvidersEvent = null;
            didConnectEvent = null;
            didDisconnectEvent = null;
            didGetInfoEvent = null;
            didPostEvent = null;
            didFailEvent = null;
        }
    }
}
