/*
 * Lets the user choose which copy serves as the base of an enhancement entry. The list shows the
 * entry's GetEmblemList; a pick writes the chosen emblem into baseUserEmblem, calls onSelectUnit,
 * then closes. isInputDisabled blocks input from the first close until OnFinishHide.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UI.Parts;
using App.Model;

using UI.Module.Common.Popup;

namespace UI.Module.Emblem
{
	public class EmblemEnhanceUnitPopup : PopupBase
	{
		public enum Keys
		{
			EmblemEnhance,
		}
	
		[SerializeField]
		private ScrollListController list;
		
		public System. Action<EmblemEnhance> onSelectUnit;
		
		private bool isInputDisabled;
		
		private EmblemEnhance emblemEnhance;
		
		public override void Initialize ()
		{
			if (IsInitialize) return;
			base.Initialize ();
			
			list.Initialize(null);
			list.onSelectNode = OnSelectNode;
		}
		
		
		
		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			
			emblemEnhance = datas[Keys.EmblemEnhance] as EmblemEnhance;
			list.UpdateList(emblemEnhance.GetEmblemList());
		}
			
		
		public override void OnClickClose()
		{
			if (isInputDisabled) return;
			isInputDisabled = true;
			
			base.OnClickClose();
		}
		
		protected override void OnFinishHide ()
		{
			base.OnFinishHide ();
			isInputDisabled = false;
		}
		
		
		protected void OnSelectNode(int index, object obj, ScrollListNode node)
		{
			if (isInputDisabled) return;
			
			// This is the same entry object the module's list holds, so the change shows there
			// too.
			emblemEnhance.baseUserEmblem = obj as UserEmblem;
			if (onSelectUnit != null) onSelectUnit(emblemEnhance);
			
			// Cleared first because OnClickClose ignores calls while the flag is set.
			isInputDisabled = false;
			OnClickClose();
		}
	}
}
