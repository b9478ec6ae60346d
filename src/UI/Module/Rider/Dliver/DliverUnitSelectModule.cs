/*
 * Unit material selection that keeps only units having a Dliver, lets non-unit materials through,
 * and stores the filtered list in chosenList before returning it.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using App.Model.UnitUpdate;
using UI.Module.Rider.Common;

namespace UI.Module.Rider.Dliver
{
    public class DliverUnitSelectModule : UnitSelectModule
    {
        [SerializeField]
        protected UnityEngine.UI.Button filterButton;
        [SerializeField]
        protected UnityEngine.UI.Button SortButton;

        protected override List<UnitMaterial> GetUnitMaterialList()
        {
            var list = base.GetUnitMaterialList().Where(mat => mat.IsUnit ? mat.unit.unit.HasDliver() : true).ToList();

            chosenList = list;

            return list;
        }
    }
}
