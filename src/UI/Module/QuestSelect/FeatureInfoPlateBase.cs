/*
 * Base for the feature info plates: the owner assigns the title and stage-image delegates,
 * ChangeTitle and LoadStageImage forward to them and only log when they are unset, and
 * ChangeRivalState and Release do nothing unless a subclass overrides them, as FeatureGcInfoPlate
 * does.
 */
using System;
using UnityEngine;

namespace UI.Module.QuestSelect
{
    public abstract class FeatureInfoPlateBase : MonoBehaviour, IFeatureInfoPlate
    {
        /// <summary>
        /// Public fields, so a subclass can also invoke them directly, which bypasses the null
        /// checks below.
        /// </summary>
        public Action<string> onChangeTitle;
        public Action<string> onLoadStageImage;
        public abstract void Show(App.Model.Quest quest, App.Model.UserFeature userFeature);

        public void ChangeTitle(string title)
        {
            if (this.onChangeTitle != null)
            {
                this.onChangeTitle(title);
            }
            else
            {
                Debug.LogError("onChangeTitle is null.");
            }
        }

        public void LoadStageImage(string spriteName)
        {
            if (this.onLoadStageImage != null)
            {
                this.onLoadStageImage(spriteName);
            }
            else
            {
                Debug.LogError("onLoadStageImage is null.");
            }
        }

        public virtual void ChangeRivalState(App.Model.UserFeatureRival.State state) { }

        public virtual void Release() { }
    }
}
