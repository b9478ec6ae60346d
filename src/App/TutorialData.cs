/*
 * Stores tutorial records keyed by id, with one record for each id.
 */
using UnityEngine;

using App.Model;

namespace App
{
    public class TutorialData : BaseData<int, Tutorial, Tutorial>
    {
        protected override void AddModel(Tutorial model)
        {
            this.dictionary.Add(model.id, model);
        }
    }
}
