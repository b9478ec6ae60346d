/*
 * Unit selection list for evolution that also shows the evolution cost. That cost is coloured by
 * whether the user can pay it.
 */
using System.Collections.Generic;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Evolution
{
    public class EvolveUnitSelectModule : UnitSelectModule
    {
        // Variable
        [SerializeField] protected Text cashText;
        [SerializeField] private List<RectTransform> rootRectTransforms;
        protected App.Model.UnitUpdate.Evolve.Evolve evolve;

        // === Public methods ===
        public void InitializeEvolve(App.Model.UnitUpdate.Evolve.Evolve e)
        {
            // The Evolve is stored before Initialize so that UpdateView, which calls CalcCash on
            // it, has it from the start.
            evolve = e;
            Initialize();
        }

        public override void UpdateView()
        {
            base.UpdateView();
            SetCash(evolve.CalcCash());
        }

        public void SetCash(int cash)
        {
            // The cost turns red when the user lacks enough cash and is white otherwise.
            var color = UserData.OwnUser.HasEnoughCash(cash) ? Color.white : Color.red;
            cashText.text = cash.ToString();
            cashText.color = color;
        }
    }
}
