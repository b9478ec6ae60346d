/*
 * One emblem slot icon. Initialize stores its index and whether it can be selected, and then
 * SetEmblem, SetEmpty or SetDisable sets what it shows and whether its button responds. The
 * limited and touch marks, the level text and the holder follow from the selectable flag and the
 * emblem. Clicks go through OnClick to OnClickIconCallback with the icon itself, and model holds
 * the shown emblem for CanSelect and GetEmblem.
 */
using static App.Model.Emblem;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Parts.Unit.Common
{
    public class EmblemIcon : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private IconContent iconContent;
        [SerializeField] private Text levelText;
        [SerializeField] private GameObject holder;
        [SerializeField] private GameObject selected;
        [SerializeField] private GameObject touch;
        [SerializeField] private Image limited;

        protected int index;
        protected bool isSelectable;
        protected App.Model.UserEmblem model;

        public UnityAction<EmblemIcon> OnClickIconCallback { get; set; }

        /// <summary>
        /// Initialize must run before SetEmblem or SetEmpty, because both read isSelectable.
        /// </summary>
        public void Initialize(int idx, bool canSelect)
        {
            index = idx;
            isSelectable = canSelect;
        }

        public void SetEmblem(App.Model.UserEmblem userEmblem)
        {
            model = userEmblem;
            iconContent.SetIconContent(userEmblem.Emblem);
            levelText.text = userEmblem.level.ToString();
            levelText.gameObject.SetActive(true);
            holder.SetActive(true);
            // In a selectable slot a normal emblem is clickable, and a limited emblem is not
            // clickable but shows the limited mark; in a slot that cannot be selected neither
            // happens.
            SetButtonActive(isSelectable && !userEmblem.Emblem.IsLimited());
            SetLimitedMark(isSelectable && userEmblem.Emblem.IsLimited());
            SetTouchMark(false);
        }

        public void SetEmpty(Category category)
        {
            // Emblemの中身無し
            model = null;
            // An empty slot shows its category icon instead of an emblem, with no level text.
            iconContent.SetIconContent(category);
            levelText.gameObject.SetActive(false);
            holder.SetActive(true);
            // An empty selectable slot is clickable and shows the touch mark that invites a tap.
            SetButtonActive(isSelectable);
            SetTouchMark(isSelectable);
            SetLimitedMark(false);
        }

        public void SetDisable()
        {
            // A disabled slot hides its holder and all marks, and its button cannot be pressed.
            iconContent.SetIconContent();
            holder.SetActive(false);
            SetButtonActive(false);
            SetTouchMark(false);
            SetLimitedMark(false);
        }

        public void SetSelected(bool isSelect)
        {
            selected.SetActive(isSelect);
            if (button != null)
            {
                // While selected, the button component is switched off so the same icon cannot
                // fire again; deselecting turns it back on. This is separate from the interactable
                // flag set elsewhere.
                button.enabled = !isSelect;
            }
        }

        protected void SetButtonActive(bool isActive)
        {
            // The button and the marks below are optional references, so each is null-checked.
            if (button != null)
            {
                button.interactable = isActive;
            }
        }

        protected void SetTouchMark(bool isActive)
        {
            if (touch != null)
            {
                touch.SetActive(isActive);
            }
        }

        protected void SetLimitedMark(bool isActive)
        {
            if (limited != null)
            {
                limited.gameObject.SetActive(isActive);
            }
        }

        public bool CanSelect()
        {
            // True whenever an emblem model is present, whatever the selectable flag says.
            return GetEmblem() != null;
        }

        public App.Model.UserEmblem GetEmblem()
        {
            return model;
        }

        public void OnClick()
        {
            if (OnClickIconCallback != null) OnClickIconCallback(this);
        }

        public int GetIndex()
        {
            return index;
        }
    }
}
