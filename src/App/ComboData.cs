/*
 * Stores combo definitions keyed by id, one Combo per id.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class ComboData : BaseData<int, Combo, Combo>
    {
        protected override void AddModel(Combo model)
        {
            dictionary.Add( model.id, model );
        }
    }
}
