/*
 * Shows a match result by setting an image's sprite and a locale text chosen from the match
 * status. UpdateView expects both Keys.Sprite and Keys.Result, keyed by the enum values themselves
 * rather than their names. If the table or either key is missing, it logs an error and leaves the
 * view unchanged.
 */
using UI.Module.Common.Popup;
using static App.Model.GvgMatch;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Feature
{
    public class FeatureGvgMatchResultPopup : PopupBase
    {
        public enum Keys
        {
            Sprite,
            Result,
        }
        
        [SerializeField] private Image image;
        [SerializeField] private Text result;

        public override void Initialize()
        {
            if (IsInitialize)
            {
                return;
            }

            base.Initialize();
        }

        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);

            if (datas == null || !datas.Contains(Keys.Result) || !datas.Contains(Keys.Sprite))
            {
                Debug.LogError("required params does not exists.");
                return;
            }

            image.sprite = datas[Keys.Sprite] as Sprite;
            var status = (MatchStatus) datas[Keys.Result];
            // The text key is built from the status name in upper case; a member named Win, for
            // example, would look up FEATURE_GVG_MATCH_RESULT_WIN, so each MatchStatus member
            // needs such a locale entry.
            result.text = Singleton<LocaleTextManager>.Instance.GetText(string.Format("FEATURE_GVG_MATCH_RESULT_{0}", status.ToString().ToUpper()));
        }
    }
}
