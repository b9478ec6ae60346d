using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's wallet replies.
    /// Each reply goes to the subscribers of the pending request, which are dropped once it has
    /// run, so each one hears at most one reply.
    /// </summary>
    public class WalletHandler : MonoBehaviour
    {
        public static event Action<Balance> didBalanceEvent;
        public static event Action<CurrencyInfo> didDepositEvent;
        public static event Action<CurrencyInfo> didWithdrawEvent;
        public static event Action<Error> didFailEvent;

        public void DidBalance(string json)
        {
            if (didBalanceEvent == null) return;

            var callback = didBalanceEvent;
            Balance result;
            try
            {
                result = JsonReader.Deserialize<Balance>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidDeposit(string json)
        {
            if (didDepositEvent == null) return;

            var callback = didDepositEvent;
            CurrencyInfo result;
            try
            {
                result = JsonReader.Deserialize<CurrencyInfo>(json);
            }
            catch (JsonDeserializationException e) { JsonDeserializationFail(e); return; }

            RemoveAllDelegates();
            callback(result);
        }

        public void DidWithdraw(string json)
        {
            if (didWithdrawEvent == null) return;

            var callback = didWithdrawEvent;
            CurrencyInfo result;
            try
            {
                result = JsonReader.Deserialize<CurrencyInfo>(json);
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
            didBalanceEvent = null;
            didDepositEvent = null;
            didWithdrawEvent = null;
            didFailEvent = null;
        }
    }
}
