/*
 * Implements the terms service with mock behaviour: each callback method logs through Logger.Buzz
 * and passes both callbacks to the inherited Call<Terms>. The four flags of the longer Agree
 * overload are never read, and ShowTerms only logs.
 */
using System;
using Sollevik;
using UnityEngine;

namespace Sollevik
{
    public class TermsMockService : MockService, ITermsService
    {

        public TermsMockService()
        {
           
        }

        public void GetStatus(Action<Terms> onSuccess, Action<Error> onError)
        {
			Logger.Buzz();
			Call<Terms>(onSuccess, onError);
        }

        public void Agree(Action<Terms> onSuccess, Action<Error> onError)
        {
			Logger.Buzz();
			Call<Terms>(onSuccess, onError);
        }

        public void Agree(bool usepolicy,
            bool tradelaw,
            bool currency,
            bool privacypolicy, 
            Action<Terms> onSuccess,
            Action<Error> onError)
        {
			Logger.Buzz();
			Call<Terms>(onSuccess, onError);
        }

        public void ShowTerms()
        {
            Logger.Buzz();
        }
    }
}
