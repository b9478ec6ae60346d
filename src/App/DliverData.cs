/*
 * Stores Dliver records keyed by id, one record per id.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class DliverData : BaseData<long, Dliver, Dliver>
    {
        protected override void AddModel(Dliver model)
        {
            this.dictionary.Add(model.id, model);
        }
    }
}
