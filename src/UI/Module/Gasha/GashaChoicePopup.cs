/*
 * Popup that lets the user pick one unit material from a choice and send the pick to the server.
 * The list is filled from choice.GetTargetUnitMaterials after the show animation, and selecting a
 * node enables the choice button. ExecuteChoice marks the choice locally, sends the request,
 * applies the received unit, runs the optional onChose coroutine and closes. isInputDisabled
 * blocks repeat taps and closing until the popup has hidden or a step fails.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;

namespace UI.Module.Gasha {

	public class GashaChoicePopup : PopupBase
	{
		[SerializeField]
		private Button choiceButton = null;
		[SerializeField]
		private UnitScrollSelectListController list = null;
		[SerializeField]
		private Text textNothing = null;

		private bool isInputDisabled = false;
		private App.Model.GashaChoice choice = null;

		public override void Initialize()
		{
			if (IsInitialize){
				return;
			}

			base.Initialize();
			list.onSelectNode = OnSelectNode;
			list.Initialize(null);
        }

		public override void UpdateView(Hashtable datas)
		{
			// The choice is only replaced when the key is present, so otherwise the earlier one is
			// kept.
			if (datas.ContainsKey("Choice")){
				choice = datas["Choice"] as App.Model.GashaChoice;
			}
			base.UpdateView(datas);
			choiceButton.interactable = false;
		}

		protected override void OnFinishShow()
		{
			base.OnFinishShow();
			list.UpdateList(choice.GetTargetUnitMaterials());
		}

		public void OnClickChoice()
		{
			StartCoroutine(ExecuteChoice());
		}

		private System.Collections.IEnumerator ExecuteChoice()
		{
			if (isInputDisabled || !list.IsSelected()){
				yield break;
			}
			isInputDisabled = true;

			var choseUnitMaterial = list.GetSelectUnitList().First();
			// If Chose rejects the option, input is re-enabled and no request is sent.
			if (!choice.Chose(choseUnitMaterial.optionId)){
				isInputDisabled = false;
				yield break;
			}

			var svc = new App.Service.GashaService();
			yield return svc.RequestGashaChoice(choice);

			var result = svc.ChoiceResult;
			// On a missing or error result, Cancel undoes the local pick and input is re-enabled
			// so the user can try again.
			if (result == null || result.IsError){
				choice.Cancel();
				isInputDisabled = false;
				yield break;
			}

			App.Receivable.Receive(result.unit_response);

			if (onChose != null) {
				yield return onChose();
			}

			// The base close is called directly because the overridden OnClickClose returns early
			// while isInputDisabled is set.
			base.OnClickClose();
		}

		public override void OnClickClose()
		{
			if (isInputDisabled) { return; }
			isInputDisabled = true;

			base.OnClickClose();
		}

		protected override void OnFinishHide()
		{
			base.OnFinishHide();
			isInputDisabled = false;
		}

		protected void OnSelectNode(int index, object obj, ScrollListNode node)
		{
			if (isInputDisabled) { return; }

			choiceButton.interactable = list.IsSelected();
		}

		public Func<System.Collections.IEnumerator> onChose = null;
	}

}
