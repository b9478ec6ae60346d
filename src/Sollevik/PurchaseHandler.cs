/*
 * Turns store replies into a ModelList of Product or a CurrencyInfo receipt and passes each to
 * static events shared by every handler instance. Success methods parse first and clear all events
 * only once parsing worked; a JsonDeserializationException goes to the fail subscribers as an
 * Error instead. DidFail clears first, then parses, falling back to an Error built from the
 * exception.
 */
using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's store replies: the product list, or the receipt of a finished purchase.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class PurchaseHandler : MonoBehaviour
    {
        public static event Action<ModelList<Product>> didGetProductListEvent;
        public static event Action<CurrencyInfo> didCreateEvent;
        public static event Action<Error> didFailEvent;

        public void DidGetProductList(string json)
        {
            if (didGetProductListEvent == null) return;

            var callback = didGetProductListEvent;
            ModelList<Product> result;
            try
            {
                result = JsonReader.Deserialize<ModelList<Product>>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidCreate(string json)
        {
            if (didCreateEvent == null) return;

            var callback = didCreateEvent;
            CurrencyInfo result;
            try
            {
                result = JsonReader.Deserialize<CurrencyInfo>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            // A completed purchase also ends a pending product list request, since clearing drops
            // every event.
            RemoveAllDelegates();
            callback(result);
        }

        public void DidFail(string json)
        {
            // Without a fail subscriber, the failure is only written to the log and nothing is
            // cleared.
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
            // The three events cover list, purchase and failure; a delivered reply of any one of
            // them unsubscribes all three.
            didGetProductListEvent = null;
            didCreateEvent = null;
            didFailEvent = null;
        }
    }
}
