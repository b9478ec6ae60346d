/*
 * Stores unit effects keyed by unit_id, allowing one effect per unit.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class UnitEffectData : BaseData<long, UnitEffect, UnitEffect>
    {
        protected override void AddModel(UnitEffect model)
        {
            this.dictionary.Add(model.unit_id, model);
        }
    }
}
