/*
 * Turns an App.Model.Reward into a receivable through App.Receivable.Create. It shows the count,
 * name or title, description and icon, then starts the name scroll.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FeatureRewardListNode : ListNode<App.Model.ModelBase> {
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
	public override void OnAdd(App.Model.ModelBase reward) {
		var receivedReword = App.Receivable.Create(reward as App.Model.Reward);

		this.num.text = receivedReword.Count.ToString();
		// Units show their title with an empty note; other kinds show name and description.
		if (receivedReword is App.UnitReceivable) {
			this.nameScrollScript.SetText(receivedReword.GetTitle());
			this.note.text = string.Empty;
		}
		else{
			this.nameScrollScript.SetText(receivedReword.GetName ());
			this.note.text = receivedReword.GetDescription ();
		}
		receivedReword.SetIcon (this.iconBase);

		nameScrollScript.AnimationStart();
	}
	#endregion
}
