/*
 * Base class for popups where several choices can be selected. Initialize runs once, wires the
 * optional select-all button, and registers a hide-finished callback. OnFilter runs after the hide
 * animation only when the popup was closed through OnDeside; a plain close clears the flag, so
 * nothing is applied.
 */
using System;
using System.Linq;
using UI.Parts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common.Popup
{
	[Serializable]
	public abstract class SelectPopup<TChoice> : PopupBase where TChoice : IChoice
	{
		public enum Keys
		{
			Choices,
		}

		[SerializeField]
		protected Button selectAllButton;
		[SerializeField]
		protected TChoice[] choices;

		private bool isDecideClose = false;

		protected abstract void OnFilter();

		public override void Initialize()
		{
			if (IsInitialize)
			{
				return;
			}

			base.Initialize();

			if (selectAllButton != null)
			{
				selectAllButton.onClick.AddListener(OnAutoSelect);
			}

			HideFinishCallBack = OnHideFinishCallBack;
		}

		private void OnHideFinishCallBack()
		{
			if (isDecideClose)
			{
				OnFilter();
			}
		}

		public override void OnClickClose()
		{
			isDecideClose = false;
			base.OnClickClose();
		}

		public void OnDeside()
		{
			isDecideClose = true;
			base.OnClickClose();
		}

		/// <summary>
		/// Counts the choices that report themselves as selected. An empty array gives 0.
		/// </summary>
		protected int GetSelectedCount()
		{
			return choices.Count(choice => choice.IsSelected());
		}

		protected void SetSelectAllChoices()
		{
			foreach (var choice in choices)
			{
				choice.On();
			}
		}

		/// <summary>
		/// Turns every choice on, and subclasses may override this.
		/// </summary>
		protected virtual void OnAutoSelect()
		{
			SetSelectAllChoices();
		}
	}
}
