/*
 * Runs the emblem equip screen for one unit. It holds an Equip model and draws it through the icon
 * set and the slot list. It has a view mode, which shows a confirm button, and an edit mode, which
 * hides that button and keeps icon selection. InitializeEquip must run before UpdateView or any
 * button handling, because they all read equip. Icon clicks go from the icon set into
 * OnClickEmblemIconCallback, which forwards them outward and refreshes the confirm button. The
 * confirm and detail popups are created on first use, reused after that, and torn down in Destroy.
 */
using System.Collections;
using App;
using App.Model.UnitUpdate;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Parts.Unit.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI.Module.Rider.Emblem
{
    public class UnitEmblemModule : ModuleBase
    {
        // Variable
        [SerializeField] protected EmblemIcons icons;
        [SerializeField] protected EmblemSlotList slots;
        [SerializeField] protected Button confirmButton;
        [SerializeField] protected Text confirmButtonText;
        protected Equip equip;
        protected Mode mode;

        // Modals
        protected ConfirmPopup confirmPopup;
        protected UnitEmblemDetailPopup detailPopup;

        public UnityAction OnClickIconCallback { get; set; }

        public UnityAction OnEquipConfirmedCallback { get; set; }

        // Life cycle
        public override void Destroy()
        {
            base.Destroy();

            if (confirmPopup != null)
            {
                confirmPopup.Destroy();
                Object.Destroy(confirmPopup.gameObject);
            }

            if (detailPopup != null)
            {
                detailPopup.Destroy();
                Object.Destroy(detailPopup.gameObject);
            }
        }

        // === Public methods ===
        public void InitializeEquip(Equip equip)
        {
            Initialize();
            this.equip = equip;
            // The mode field starts as View, the first enum member, so the first call passes true.
            // A later re-initialize keeps the current mode: if the screen is in Edit, this passes
            // false and it stays in Edit.
            SwitchMode(mode == Mode.View);
            icons.OnClickEmblemIconCallback = OnClickEmblemIconCallback;
            SetConfirmButtonView();
        }

        public void UpdateView()
        {
            // Without a base unit the previous display is left as it is; slots.UpdateView would
            // read the base unit's slot categories, so this guard has to come first.
            if (!equip.HasBase()) return;
            icons.UpdateView(equip);
            slots.UpdateView(equip);
            SetConfirmButtonView();
        }

        public void SwitchMode(bool isView)
        {
            mode = isView ? Mode.View : Mode.Edit;
            confirmButton.gameObject.SetActive(isView);
            // Going back to view mode drops any icon selection made while editing.
            if (isView) icons.Release();
            SetConfirmButtonView();
        }

        public bool IsSelected()
        {
            return icons.IsSelected();
        }

        public int GetSelectedSlotIndex()
        {
            // When nothing is selected this returns 0, which is also the first slot's index, so
            // callers that care must check IsSelected first.
            return IsSelected() ? icons.GetSelectedIcon().GetIndex() : 0;
        }

        public void OnClickEmblemIconCallback()
        {
            if (OnClickIconCallback != null) OnClickIconCallback();
            SetConfirmButtonView();
        }

        public void OnClickConfirmButton()
        {
            // 確認モーダル
            if (confirmPopup == null)
                confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            var dataParams = new Hashtable();
            dataParams.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
            dataParams.Add(ConfirmPopup.keys.Note,
                Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_CONFIRM_POPUP_TEXT"));
            dataParams.Add(ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
            dataParams.Add(ConfirmPopup.keys.Size, new Vector2(714, 350));
            Singleton<SceneManager>.Instance.AddPopup(confirmPopup,
                Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_CONFIRM_POPUP_TITLE"), OnConfirmPopupClose,
                dataParams);
        }

        protected void OnConfirmPopupClose(PopupBase popup)
        {
            // The equip callback fires only when the popup closed through OK; closing any other
            // way does nothing.
            if (confirmPopup.IsOk() && OnEquipConfirmedCallback != null)
                OnEquipConfirmedCallback();
        }

        public void OnClickDetailButton()
        {
            // エンブレム詳細モーダル
            if (detailPopup == null)
                detailPopup = ModuleFactory.CreateModule<UnitEmblemDetailPopup>();
            var dataParams = new Hashtable();
            // The detail popup gets the temporary emblem list under the "Emblems" key, with no
            // title and no close handler, on the foreground canvas.
            dataParams.Add("Emblems", equip.GetTmpEmblemList());
            Singleton<SceneManager>.Instance.AddPopup(detailPopup, string.Empty, null, CanvasLabel.ForeFront,
                dataParams);
        }

        // === Protected methods ===
        private void SetConfirmButtonView()
        {
            // While the button is hidden in edit mode its state is not updated; SwitchMode shows
            // the button first and then calls this, so the state is correct again whenever the
            // button appears.
            if (!confirmButton.gameObject.activeSelf) return;
            // Emblem in base, or Emblem in tmp
            var selectable = equip.HasBase() && equip.GetBase().HasEmblem() ||
                             equip.HasBase() && equip.HasTmpEmblem();
            // Confirm is enabled only if there is a base unit and either that unit already has an
            // emblem or a temporary emblem has been chosen. With no base unit it is always
            // disabled.
            if (selectable)
            {
                confirmButton.interactable = true;
            }
            else
            {
                confirmButton.interactable = false;
            }

            // The label colour follows the interactable state: white when enabled, the shared
            // disabled colour otherwise.
            confirmButtonText.color = confirmButton.interactable ? Color.white : Colors.Disable;
        }


        public EmblemIcon GetTutorialEmblemCategoryTarget(int slotNo)
        {
            // Slot numbers count from 1 and icon indices from 0, so slot 1 maps to index 0. Slot 0
            // or a negative value is clamped to index 0.
            return icons.GetIconByIndex(Mathf.Max(slotNo - 1, 0));
        }

        public void SelectEmblemIcon(EmblemIcon emblemIcon)
        {
            // A null icon only logs a warning and is still passed on to the icon set.
            if (emblemIcon == null)
            {
                Debug.LogWarning("Emblem Icon is null");
            }

            icons.OnClickEmblemIcon(emblemIcon);
        }

        public void CloseConfirmPopup()
        {
            // Closes the popup only if it exists and is showing; otherwise nothing happens.
            if (confirmPopup != null && confirmPopup.gameObject.activeSelf)
            {
                confirmPopup.OnClickClose();
            }
        }

        public void ForceCloseConfirmPopupWithOK()
        {
            if (confirmPopup == null)
            {
                return;
            }

            // Presses OK on the popup without checking whether it is showing, so the close handler
            // can still report OK.
            confirmPopup.OnClickOKButton();
        }

        protected enum Mode
        {
            View,
            Edit,
        }
    }
}
