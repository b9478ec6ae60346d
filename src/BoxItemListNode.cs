/*
 * Shows one App.IReceivable in a scroll list row: its count, a scrolling name and a note. It then
 * sets the icon and starts the name scroll.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BoxItemListNode : ScrollListNode {
	#region Object Method
	[SerializeField]
	private Text num;
	[SerializeField]
	private Text note;
	[SerializeField]
	private UI.Parts.Common.Icon.IconBase iconBase;
	[SerializeField]
	private ScrollText nameScrollScript;
	#endregion

	#region Override Method
	protected override void UpdateNodeInner(object data) {
		var reward = data as App.IReceivable;
		num.text = reward.Count.ToString();
		// Unit rewards show their title and an empty note; every other kind shows its name and
		// description.
		if (reward is App.UnitReceivable) {	
			nameScrollScript.SetText(reward.GetTitle());
			note.text = string.Empty;
		}
		else {
			nameScrollScript.SetText(reward.GetName());
			note.text = reward.GetDescription();
		}
		reward.SetIcon(iconBase);
		nameScrollScript.AnimationStart();
	}
	#endregion
}
