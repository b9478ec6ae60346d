/*
 * Base class for popups where exactly one choice is selected, like a radio group. Initialize runs
 * once, points every choice's OnSelect at this popup, and preselects the default if one is set.
 * UpdateView turns on the choice whose key matches, turns the others off, and records currentKey.
 * As with the multi-select base, OnFilter runs after hiding only when the popup was closed through
 * OnDecide.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Parts.Common;
using UnityEngine;

namespace UI.Module.Common.Popup
{
	[Serializable]
	public abstract class SingleSelectPopup<TChoice> : PopupBase where TChoice : class, IChoice
	{
		[SerializeField]
		protected List<TChoice> selects = new List<TChoice>();
		[SerializeField]
		protected TChoice defaultSelect;

		protected string currentKey;

		private bool isDecideClose = false;

		protected abstract void OnFilter();

		public override void Initialize()
		{
			if (IsInitialize)
			{
				return;
			}

			base.Initialize();

			foreach (var m in selects)
			{
				m.OnSelect = OnSelect;
			}

			if (HasDefault())
			{
				UpdateView(defaultSelect.GetKey());
			}

			HideFinishCallBack = OnHideFinishCallBack;
		}

		/// <summary>
		/// Overload taking a key, which is separate from the Hashtable version. A key with no match
		/// turns every choice off but is still recorded.
		/// </summary>
		public void UpdateView(string selectKey)
		{
			foreach (var m in selects)
			{
				if (m.GetKey() == selectKey)
				{
					m.On();
				}
				else
				{
					m.Off();
				}
			}
			currentKey = selectKey;
		}

		public bool HasDefault()
		{
			return defaultSelect != null;
		}

		public bool IsSelected()
		{
			return selects.Any(c => c.IsSelected());
		}

		public TChoice GetSelected()
		{
			return selects.FirstOrDefault(c => c.IsSelected());
		}

		private void OnHideFinishCallBack()
		{
			if (isDecideClose)
			{
				OnFilter();
			}
		}

		/// <summary>
		/// When A is current and the user taps B, both report selected, so hit is B and
		/// UpdateView("B") turns A off. When the user taps A off, nothing is selected, so the popup
		/// falls back to the default. With no default set, hit is null and nothing changes.
		/// </summary>
		private void OnSelect()
		{
			if (!IsSelected() && HasDefault())
			{
				UpdateView(defaultSelect.GetKey());
			}
			else
			{
				var hit = selects.FirstOrDefault(m => m.IsSelected() && m.GetKey() != currentKey);
				if (hit != null)
				{
					UpdateView(hit.GetKey());
				}
			}
		}

		public override void OnClickClose()
		{
			isDecideClose = false;
			base.OnClickClose();
		}

		public void OnDecide()
		{
			isDecideClose = true;
			base.OnClickClose();
		}
	}
}
