/*
 * Resolves a state rate by id: it loads the BattleStateRate record, asks the registered providers
 * which of them accept it for the owner, and computes the value from the base rate of the only
 * match. Providers are held in a list without duplicates, managed through register and unregister
 * calls.
 */
using System;
using System.Collections.Generic;
using App.Model;
using Logic = BattleScene.Logic;

namespace BattleScene.Logic
{
    public partial class BattleStateRateManager : Singleton<BattleStateRateManager>
    {
        public interface IBattleStateRateProvider
        {
            bool IsAvailable(BattleStateRate rate, IBattleStateRateOwner owner);
            float GetBaseRate(int filter_type, long filter_value);
        }

        private List<IBattleStateRateProvider> providerList = new List<IBattleStateRateProvider>();
        public BattleStateRateManager()
        {
        }

        /// <summary>
        /// Registering a provider that is already registered is ignored.
        /// </summary>
        public void RegisterProvider(IBattleStateRateProvider provider)
        {
            if (false == providerList.Contains(provider))
            {
                providerList.Add(provider);
            }
        }

        public void UnregisterProvider(IBattleStateRateProvider provider)
        {
            if (providerList.Contains(provider))
            {
                providerList.Remove(provider);
            }
        }

        private float GetStateRate(BattleStateRate rate, IBattleStateRateOwner owner)
        {
            var list = providerList.FindAll((IBattleStateRateProvider provider) => { return provider.IsAvailable(rate, owner); });
            // Zero or several matching providers give 0, which makes an ability value scaled by
            // this rate floor to 0.
            if (list.Count == 1)
            {
                return this.GetStateRate(rate, list[0]);
            }
            else
            {
                return 0f;
            }
        }

        private float GetStateRate(BattleStateRate rate, IBattleStateRateProvider provider)
        {
            // The provider's base rate, chosen by the record's filter type and value, is passed to
            // the record's GetValue to produce the final rate.
            return rate.GetValue(provider.GetBaseRate((int)rate.filter_type, rate.filter_value));
        }

        public float GetStateRate(int id, IBattleStateRateOwner owner)
        {
            BattleStateRate rate = App.Data.BattleStateRate.GetByKey(id);
            return GetStateRate(rate, owner);
        }
    }
}
