/*
 * A plate showing a title, a stage image chosen by sprite name, and a rival state.
 */
using UnityEngine;

namespace UI.Module.QuestSelect
{
    public interface IFeatureInfoPlate
    {
        void ChangeTitle(string title);

        void LoadStageImage(string spriteName);

        void ChangeRivalState(App.Model.UserFeatureRival.State state);
    }
}
