/*
 * Offers three ways to strip emblems from riders (every rider that can be unequipped, only those
 * outside a deck, or only those picked in an attached UnitSelectModule) and sends the chosen set
 * to the server. UpdateView loads the candidate riders once and enables each button only if its
 * subset is non-empty. A click then runs the ExecuteUnequip coroutine, which filters the same
 * cached list again, awaits EmblemService, applies the change locally and closes. The
 * isInputDisabled flag is shared by clicks and closing so only one request or close runs at a
 * time, and OnFinishHide clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using App.Service;
using UI.Module.Common.Popup;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace UI.Module.Emblem
{
    public class EmblemUnequipAllConfirmPopup : PopupBase
    {
        public enum UnequipType
        {
            None = 0,
            All = 1,
            NotInDeck = 2,
            Selected = 3,
        }

        [SerializeField]
        private Button buttonAll;

        [SerializeField]
        private Button buttonNotInDeck;

        [SerializeField]
        private Button buttonSelected;

        [SerializeField]
        private Text buttonAllText;

        [SerializeField]
        private Text buttonNotInDeckText;

        [SerializeField]
        private Text buttonSelectedText;

        private bool isInputDisabled;

        /// <summary>
        /// Reset to None on each UpdateView and set as soon as a button starts an unequip, before
        /// the request is sent or its result checked.
        /// </summary>
        private UnequipType unequipType = UnequipType.None;

        /// <summary>
        /// Candidate riders fetched in UpdateView; every subset in GetTargets is filtered from this
        /// list, so UpdateView must run before any click.
        /// </summary>
        private List<UserRider> targets;

        public UnitSelectModule UnitSelectModule { protected get; set; }

        public bool IsUnequiped()
        {
            return unequipType != UnequipType.None;
        }

        public override void UpdateView(Hashtable datas)
        {
            this.unequipType = UnequipType.None;
            targets = UserData.Unit.GetListCanUnequipEmblems();

            this.buttonAll.interactable = this.HasTarget(UnequipType.All);
            this.buttonNotInDeck.interactable = this.HasTarget(UnequipType.NotInDeck);
            this.buttonSelected.interactable = this.HasTarget(UnequipType.Selected);

            this.buttonAllText.color = this.buttonAll.IsInteractable() ? Color.white : Colors.Disable;
            this.buttonNotInDeckText.color = this.buttonNotInDeck.IsInteractable() ? Color.white : Colors.Disable;
            this.buttonSelectedText.color = this.buttonSelected.IsInteractable() ? Color.white : Colors.Disable;
            base.UpdateView(datas);
        }

        private bool HasTarget(UnequipType type)
        {
            // Without an attached selection module there is no selection to read, so Selected is
            // reported empty rather than calling GetTargets, which would dereference the null
            // module.
            if (type == UnequipType.Selected && this.UnitSelectModule == null)
            {
                return false;
            }

            return this.GetTargets(type).Count > 0;
        }

        private List<UserRider> GetTargets(UnequipType type)
        {
            switch (type)
            {
                case UnequipType.NotInDeck:
                    return this.targets.Where(u => !u.IsInDeck()).ToList();
                case UnequipType.Selected:
                    // The id sequence is lazy, so it is re-read from the list's current selection
                    // for each candidate; a rider counts only if its id matches a selected unit's
                    // id.
                    IEnumerable<int> selectedUnitIds = this.UnitSelectModule.List.GetSelectUnitList().Select(
                        um => um.unit.id);
                    return this.targets.Where(u => selectedUnitIds.Contains(u.id)).ToList();
                default:
                    // All (and None) return the cached list itself, not a copy.
                    return this.targets;
            }
        }

        public void OnClickAll()
        {
            this.StartCoroutine(this.ExecuteUnequip(UnequipType.All));
        }

        public void OnClickNotInDeck()
        {
            this.StartCoroutine(this.ExecuteUnequip(UnequipType.NotInDeck));
        }

        public void OnClickSelected()
        {
            this.StartCoroutine(this.ExecuteUnequip(UnequipType.Selected));
        }

        protected IEnumerator ExecuteUnequip(UnequipType type)
        {
            if (isInputDisabled)
            {
                yield break;
            }

            this.unequipType = type;
            isInputDisabled = true;

            List<UserRider> unequipTargets = this.GetTargets(type);

            // If the subset is empty, input is re-enabled so another button or close can still be
            // used.
            if (unequipTargets.Count <= 0)
            {
                Debug.LogError("target not found");
                isInputDisabled = false;
                yield break;
            }

            EmblemService svc = new EmblemService();
            yield return svc.RequestUnequip(unequipTargets.Select(u => u.id).ToList());

            // On a missing or failed response the popup stays open with input restored, and local
            // rider data is left untouched.
            if (svc.EmblemUnequip == null || svc.EmblemUnequip.IsError)
            {
                isInputDisabled = false;
                yield break;
            }

            foreach (UserRider target in unequipTargets)
            {
                target.UnequipEmblems();
            }

            // Calls the base close directly because the override below would return early while
            // isInputDisabled is still true; OnFinishHide clears the flag afterwards.
            base.OnClickClose();
        }

        public override void OnClickClose()
        {
            if (this.isInputDisabled)
            {
                return;
            }

            this.isInputDisabled = true;
            base.OnClickClose();
        }

        protected override void OnFinishHide()
        {
            base.OnFinishHide();
            this.isInputDisabled = false;
        }
    }
}
