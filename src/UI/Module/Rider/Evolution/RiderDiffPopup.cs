/*
 * Popup that compares a rider before and after evolution. The old panel shows the base unit, and
 * the evolved panel shows the result through SetEvolve. UpdateView expects an Evolve stored under
 * EvolveData in its hashtable, and the evolve button forwards presses to ConfirmButtonCallBack set
 * by the owner. Destroy tears down both child modules before the popup itself.
 */
using System.Collections;
using App;
using App.Model;
using App.Model.UnitUpdate.Evolve;
using UI.Module.Common.Popup;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UI.Module.Rider.Evolution
{
    public class RiderDiffPopup : PopupBase
    {
        /// <summary>
        /// Hashtable key under which callers pass the Evolve into UpdateView.
        /// </summary>
        public const string EvolveData = "EvolveData";

        // Variable
        [SerializeField] protected Button evolveButton;
        [SerializeField] protected Text evolveButtonText;
        [SerializeField] protected RiderStatusMenuModule oldUnitStatus;
        [SerializeField] protected EvolveRiderStatusMenuModule evolveUnitStatus;

        public UnityAction ConfirmButtonCallBack { private get; set; }

        // Life cycle
        public override void Initialize()
        {
            base.Initialize();
            
            oldUnitStatus.Initialize();
            evolveUnitStatus.Initialize();
            // The evolved panel shows a unit that does not exist yet, so its protect toggle is
            // turned off; only the old panel receives UpdateProtectCallback.
            evolveUnitStatus.SetUserRiderPopupProtectEnable(false);
            oldUnitStatus.SetButtonType(RiderStatusMenuModule.ButtonType.Detail);
            evolveUnitStatus.SetButtonType(RiderStatusMenuModule.ButtonType.Detail);
            // Button presses go through OnConfirmButton, which checks for a callback first, so a
            // press before the owner sets one does nothing.
            AddBtnEventListener(evolveButton.gameObject, OnConfirmButton);
        }

        public override void Destroy()
        {
            if (oldUnitStatus != null)
            {
                oldUnitStatus.Destroy();
                Object.Destroy(oldUnitStatus.gameObject);
            }

            // Casting to bool uses Unity's object truth test, which is false for a null or
            // destroyed component, the same as the check above.
            if ((bool) evolveUnitStatus)
            {
                evolveUnitStatus.Destroy();
                Object.Destroy(evolveUnitStatus.gameObject);
            }

            // The base teardown runs last, after both child modules are destroyed.
            base.Destroy();
        }

        public override void UpdateView(Hashtable dataParams)
        {
            var evolve = dataParams[EvolveData] as Evolve;
            // The as-cast gives null when the key is missing or holds another type; in that case,
            // or when evolution is impossible, the previous display stays.
            if (evolve == null || !evolve.IsReady() || !evolve.GetBase().unit.CanEvolve()) return;
            // 進化前
            oldUnitStatus.SetUnit(evolve.GetBase(), true);
            // 進化後
            evolveUnitStatus.SetEvolve(evolve);
            // 進化決定ボタン
            evolveButton.interactable = evolve.CanEvolve();
            // The button label colour follows the button: white when evolution is allowed, the
            // disabled colour otherwise.
            evolveButtonText.color = evolveButton.interactable ? Color.white : Colors.Disable;
        }

        // === Public methods ===
        public void SetUpdateProtectCallback(UnityAction callback)
        {
            // Protect changes are reported only from the pre-evolution panel.
            oldUnitStatus.UpdateProtectCallback = callback;
        }
        private void OnConfirmButton()
        {
            if (ConfirmButtonCallBack != null)
            {
                ConfirmButtonCallBack();
            }
        }
    }
}
