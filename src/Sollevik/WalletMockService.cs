/*
 * Mocks the wallet service: each method logs through Logger.Buzz and passes its callbacks to Call,
 * with Balance or CurrencyInfo as the result type.
 */
using System;
using Sollevik;

namespace Sollevik
{
    public class WalletMockService : MockService, IWalletService
    {
        public WalletMockService()
        {
        }

        public void Balance(Action<Balance> onSuccess, Action<Error> onError)
        {
            Logger.Buzz();
            Call<Balance>(onSuccess, onError);
        }

        public void Deposit(string itemId, Action<CurrencyInfo> onSuccess, Action<Error> onError)
        {
            Logger.Buzz();
            Call<CurrencyInfo>(onSuccess, onError);
        }

        /// <summary>
        /// amount, productName and orderId are never read, so they cannot change the outcome.
        /// </summary>
        public void Withdraw(int amount, string productName, string orderId, Action<CurrencyInfo> onSuccess, Action<Error> onError)
        {
            Logger.Buzz();
            Call<CurrencyInfo>(onSuccess, onError);
        }
    }
}
