/*
 * Offers emblems to swap into an equip slot. UpdateView drops emblems whose ids are in Equip's
 * temporary list and keeps one per rider_id, and a pick stores it in Selected before closing.
 * Callers read Selected or IsSelected afterwards; Equip must be set before UpdateView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Module.Common.Popup;
using App.Model;

namespace UI.Module.Emblem
{
	public class EmblemEquipReplacePopup : PopupBase
	{
		public enum Keys
		{
			EmblemEquip,
		}
		
		[SerializeField]
		private ScrollListController list;
		
		public UserEmblem Selected { get; protected set; }
		public bool IsSelected
		{
			get
			{
				return Selected != null;
			}
		}
		
		public App.Model.UnitUpdate.Equip Equip { protected get; set; }
		
		private bool isInputDisabled;
		
		public override void Initialize ()
		{
			if (IsInitialize) return;
			base.Initialize ();
			
			ShowFinishCallBack = () =>
			{
				list.Reset();
			};
			
			list.Initialize(null);
			list.onSelectNode = OnSelectNode;
		}
		
		public override void UpdateView (Hashtable datas)
		{
			// Cleared first, so a close without a pick or a missing key reports nothing selected.
			Selected = null;
			
			if (!datas.ContainsKey(Keys.EmblemEquip))
			{
				Debug.LogError("params not exist");
				return;
			}
			
			App.Model.UnitUpdate.EmblemEquip equip = datas[Keys.EmblemEquip] as App.Model.UnitUpdate.EmblemEquip;
			Dictionary<long, UserEmblem> emblems = new Dictionary<long, UserEmblem>();//valueに入っているものだけが表示
			// The first emblem met for each rider_id wins, e.g. three emblems sharing one rider_id
			// show as a single row.
			foreach (UserEmblem ue in equip.GetEmblems().Where(ue => (!Equip.GetTmpEmblemIds().Contains(ue.id))))
			{
				if (!emblems.ContainsKey(ue.rider_id))
				{
					emblems.Add(ue.rider_id, ue);
				}
			}
			
			list.UpdateList(emblems.Values.ToList());
			
			base.UpdateView(datas);
		}
		
		
		protected void OnSelectNode(int index, object obj, ScrollListNode node)
		{
			if (isInputDisabled) return;
			isInputDisabled = true;
			
			Selected = obj as UserEmblem;
			
			// Calls the base close directly, because the override would return early with the flag
			// already set.
			base.OnClickClose();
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
	}
}
