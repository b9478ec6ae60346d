/*
 * Shows one stage release condition: a released marker, the target's icon and name, a scrolling
 * description for non-unit targets, and localized text for the condition kind. The released marker
 * comes from the controller given through SetController, so that must be called before the node is
 * updated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Resource;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// リストノード。 ステージの開放条件を表示する。
	/// @see StageReleaseConditionListController StageReleaseConditionListController
	/// </summary>
	public class StageReleaseConditionListNode : ScrollListNode
	{
		[SerializeField]
		private GameObject releaseIcon;
		[SerializeField]
		private UI.Parts.Common.Icon.IconBase targetIconBase;
		[SerializeField]
		private Text targetNameText;
		[SerializeField]
		private ScrollText targetDescriptionScrollText;

		[SerializeField]
		private Text releaseConditionText;

		protected StageReleaseConditionListController listConroller;

		/// <summary>
		/// リストのコントローラーを設定します。
		/// </summary>
		/// <param name="controller">Controller.</param>
		public void SetController(StageReleaseConditionListController controller)
		{
			listConroller = controller;
		}		

		/// <summary>
		/// ノードを更新する
		/// </summary>
		protected override void UpdateNodeInner(object data)
		{
			var info = data as App.Model.StageReleaseConditionInformation;
			// Data of another type logs an error and hides the whole node.
			if (info == null) {
				Debug.LogError("StageReleaseConditionInformation is null.");
				gameObject.SetActive(false);
				return;
			}

			releaseIcon.SetActive(listConroller.IsReleased(info));

			var receivable = info.receivable;
			receivable.SetIcon (targetIconBase);

			// The exact type is compared, so a subclass of UnitReceivable counts as non-unit.
			var isUnit = receivable.GetType() == typeof(App.UnitReceivable);
			// Each literal "#n" in the name becomes a line break.
			targetNameText.text = receivable.GetName().Replace("#n", "\n");
			if (!isUnit) {
				targetDescriptionScrollText.SetTextWithAnimation(receivable.GetDescription());
			}

			// Units get no description, so the scroll text is hidden for them.
			targetDescriptionScrollText.gameObject.SetActive(!isUnit);

			switch (info.conditionType) {
				case App.Model.StageReleaseConditionInformation.ConditionType.Have : {
					releaseConditionText.text = Singleton<LocaleTextManager>.Instance.GetText("STAGE_RELEASE_CONDITION_POP_HAND");
					break;
				}
				case App.Model.StageReleaseConditionInformation.ConditionType.UnitInDeck: {
					releaseConditionText.text = Singleton<LocaleTextManager>.Instance.GetText("STAGE_RELEASE_CONDITION_POP_IN_TEAM");
					break;
				}
				// Any other condition type logs an error and leaves the previous condition text.
				default: {
					Debug.LogError("ReleaseConditionType is None");
					break;
				}
			}
		}		
	}
}
