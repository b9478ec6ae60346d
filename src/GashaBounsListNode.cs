/*
 * Shows a gasha bonus reward. OnAdd takes a generic model and requires it to be a Reward.
 * UpdateView wraps the reward as a receivable, which sets the icon and the animated title.
 */
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class GashaBounsListNode : ListNode<App.Model.ModelBase>
{
	[SerializeField]
	IconBase iconBase;

	[SerializeField]
	ScrollText nameText;

	public override void OnAdd(App.Model.ModelBase model)
	{
		base.OnAdd(model);

		App.Model.Reward reward = model as App.Model.Reward;

		// A model that is not a Reward logs an error and leaves the row undrawn.
		if (reward == null)
		{
			Debug.LogError("reward is null.");
			return;
		}

		UpdateView(reward);
	}

	public void UpdateView(App.Model.Reward reward)
	{
		var receivable = App.Receivable.Create(reward);

		receivable.SetIcon(iconBase);
		nameText.SetTextWithAnimation(receivable.GetTitle());
	}
}
