/*
 * Component created for each login bonus entry by LoginBonusPopup, which passes that entry to
 * UpdateView.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

public class LoginBonusRewardNode : MonoBehaviour
{
	[SerializeField]
	private IconContent rewardContent;

	[SerializeField]
	private Text rewardOrder;

	public void UpdateView(App.Model.LoginBonus loginBonus)
	{
		
	}
}
