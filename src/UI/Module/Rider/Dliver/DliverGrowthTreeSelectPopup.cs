/*
 * Popup that lets the player choose one of the growth trees a Dliver has and asks for confirmation
 * before reporting the choice. UpdateView reads the Dliver from the Hashtable under the Dliver
 * key, shows a button only for each tree the Dliver has an id for, caches that tree's name and
 * description, and clears the selection. Choosing an option runs UpdateContents, which fills the
 * detail text and enables the decide button. Pressing decide opens a ConfirmPopup, and only an OK
 * result reaches OnDecide; OnFilter passes the selected key as an int to OnSelectedCallback.
 */
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Parts.Dliver;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ダグリバーの成長の樹を選択するポップアップ
/// </summary>
namespace UI.Module.Rider.Dliver
{
    public class DliverGrowthTreeSelectPopup : SingleSelectPopup<DliverGrowthTreeChoice>
    {
        #region public

        /// <summary>
        /// 選択肢に対応する値
        /// </summary>
        public enum Keys { None = 0, GrowthTree1, GrowthTree2, GrowthTree3 }

        /// <summary>
        /// ダグリバーのパラメータ取得用
        /// </summary>
        public const string Dliver = "Dliver";

        public System.Action<int> OnSelectedCallback { private get; set; }

        public override void Initialize()
        {
            base.Initialize();
            foreach (var choice in selects)
            {
                // Each selection change re-runs UpdateContents so the detail text and decide
                // button follow the current choice.
                choice.OnSelect += UpdateContents;
            }
            if (decideButton != null)
            {
                AddBtnEventListener(decideButton.gameObject, OnClickDecide);
            }
        }

        public override void UpdateView(Hashtable datas)
        {
            var dliver = datas[Dliver] as App.Model.Dliver;

            // Cleared so trees the current Dliver lacks leave no stale entry from an earlier
            // UpdateView.
            growthTreeDetails.Clear();
            string namePrefix = Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GROWTH_TREE_SELECT_POPUP_NAME_MARK");

            foreach (var buttonSet in buttonGrowthTree)
            {
                var key = (int)buttonSet.choice;
                // A null Dliver or an id of 0 or less hides that tree's button.
                if (dliver != null && dliver.GetGrowthTreeId(key) > 0)
                {
                    buttonSet.button.gameObject.SetActive(true);
                    var growthTreeDetail = App.Data.DliverGrowthDetail.GetByKey(key);
                    growthTreeSpriteset.LoadSpriteByIndex(buttonSet.image, key);
                    growthTreeDetails[buttonSet.choice] = new DetailStringSet
                    {
                        name = namePrefix + growthTreeDetail.name,
                        description = growthTreeDetail.description
                    };
                }
                else
                {
                    buttonSet.button.gameObject.SetActive(false);
                }
            }

            // Every choice is switched off so the popup opens with nothing selected, which
            // disables the decide button in UpdateContents.
            selects.ForEach(choice => choice.Off());

            UpdateContents();
        }

        protected override void OnDestroy()
        {
            // The confirm popup is created by this popup on demand and destroyed along with it.
            if (confirmPopup != null)
            {
                Destroy(confirmPopup.gameObject);
                confirmPopup = null;
            }
            base.OnDestroy();
        }

        #endregion

        [System.Serializable]
        class ButtonSet
        {
            public Keys choice;
            public Button button;
            public Image image;
        }

        [SerializeField]
        Button decideButton;
        [SerializeField]
        Text decideButtonText;
        [SerializeField]
        ButtonSet[] buttonGrowthTree;
        [SerializeField]
        ScriptableSpriteset growthTreeSpriteset;
        [SerializeField]
        GameObject InductionTextObject;
        [SerializeField]
        GameObject growthTreeTextRoot;
        [SerializeField]
        Text growthTreeNameText;
        [SerializeField]
        Text growthTreeDescriptionText;

        protected ConfirmPopup confirmPopup;

        protected Dictionary<Keys, DetailStringSet> growthTreeDetails = new Dictionary<Keys, DetailStringSet>();

        protected void UpdateContents()
        {
            var se = GetSelected();
            if (se != null)
            {
                decideButton.interactable = true;
                InductionTextObject.SetActive(false);
                growthTreeTextRoot.SetActive(true);
                // Relies on the selected key having an entry, which holds only for trees whose
                // buttons UpdateView showed.
                var detail = growthTreeDetails[se.GetChoice()];
                growthTreeNameText.text = detail.name;
                growthTreeDescriptionText.text = detail.description;
            }
            else
            {
                decideButton.interactable = false;
                InductionTextObject.SetActive(true);
                growthTreeTextRoot.SetActive(false);
            }
            decideButtonText.color = decideButton.interactable ? Color.white : App.Colors.Disable;
            
        }

        protected void OnClickDecide()
        {
            if (confirmPopup == null)
            {
                // Created on the first press and reused for later ones.
                confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }

            var contents = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            contents[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GROWTH_TREE_SELECT_CONFIRM_LABEL");
            contents[ConfirmPopup.keys.CloseDisp] = true;

            Singleton<SceneManager>.Instance.AddPopup(confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GROWTH_TREE_SELECT_CONFIRM"), OnCloseConfirm, CanvasLabel.ForeFront, contents);
        }

        protected void OnCloseConfirm(PopupBase popup)
        {
            // This local shadows the field; the popup passed in on close is what gets checked.
            var confirmPopup = popup as ConfirmPopup;
            if (confirmPopup != null && confirmPopup.IsOk())
            {
                //ここまできたら確定
                OnDecide();
            }
        }

        protected override void OnFilter()
        {
            var choice = GetSelected();
            // With no selection, or with no callback set, nothing is reported; a missing callback
            // is only logged as a warning.
            if (choice == null) { return; }

            if (OnSelectedCallback == null)
            {
                Debug.LogWarning("callback is null");
                return;
            }
            OnSelectedCallback((int)choice.GetChoice());
        }

        protected class DetailStringSet
        {
            public string name = string.Empty;
            public string description = string.Empty;
        }
    }
}
