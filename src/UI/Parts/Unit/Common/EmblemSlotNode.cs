using UI.Parts.Common.Icon;
using UnityEngine;

namespace UI.Parts.Unit.Common
{
	/// <summary>
	/// One slot of an emblem slot list: an emblem, an open empty slot, or a slot not yet unlocked.
	/// </summary>
	public class EmblemSlotNode : MonoBehaviour
	{
		[SerializeField] private IconContent iconContent;
		[SerializeField] private GameObject emptyMark;
		[SerializeField] private GameObject disableMark;

		public App.Model.Emblem Emblem { get; private set; }

		public void SetEmblem(App.Model.Emblem emblem)
		{
			Emblem = emblem;
			iconContent.SetIconContent(emblem);
			SetMarks(false, false);
		}

		public void SetEmpty()
		{
			Emblem = null;
			iconContent.SetIconContent();
			SetMarks(true, false);
		}

		public void SetDisable()
		{
			Emblem = null;
			iconContent.SetIconContent();
			SetMarks(false, true);
		}

		private void SetMarks(bool isEmpty, bool isDisable)
		{
			if (emptyMark != null) emptyMark.SetActive(isEmpty);
			if (disableMark != null) disableMark.SetActive(isDisable);
		}
	}
}
