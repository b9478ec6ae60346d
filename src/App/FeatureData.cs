/*
 * Stores feature records keyed by id, holding one record for each id.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class FeatureData : BaseData<int, Feature, Feature>
    {
        protected override void AddModel(Feature model)
        {
            this.dictionary.Add( model.id, model );
        }

    }
}
