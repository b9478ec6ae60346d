/*
 * Draws a ranking row with a user's nickname, a fill bar and a rank marker. The bar shows damage
 * as a fraction of defeatedHealth, and the rank marker is picked by the row Index. The first
 * update animates the bar from 0, with a delay staggered by row; later updates stop that tween and
 * set the fill directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class FeatureRivalContributeListNode : ScrollListNode
{
	[SerializeField] private Text userName;
	[SerializeField] private Image contribution;
	[SerializeField] private List<GameObject> rankList;

	/// <summary>
	/// Denominator of the fill: 250 damage against 1000 fills 0.25.
	/// </summary>
	public int defeatedHealth;
	public bool isAnimated;

	protected override void UpdateNodeInner(object data)
	{
		var userFeatureContribution = data as App.Model.UserFeatureContribution;
		this.userName.text = userFeatureContribution.nickname;

		var amount = (float)userFeatureContribution.damage / this.defeatedHealth;
		if (!this.isAnimated)
		{
			this.isAnimated = true;
			// The delay is Index / 30, so row 3 starts after 0.1 s.
			iTween.ValueTo(this.contribution.gameObject, iTween.Hash(
				"from",
				0,
				"to",
				amount,
				"time",
				0.3f,
				"delay",
				(float)Index / 30,
				"onupdatetarget",
				gameObject,
				"onupdate",
				"SetContributeAmount"
			));
		}
		else
		{
			iTween.Stop(this.contribution.gameObject);
			SetContributeAmount(amount);
		}
		this.UpdateRankUI();
	}
	private void UpdateRankUI()
	{
		// Only the rank object whose position equals Index is shown; rows at or past the list
		// count show none.
		for (var rankIdx = 0; rankIdx < this.rankList.Count; rankIdx++)
		{
			this.rankList[rankIdx].SetActive(rankIdx == this.Index);
		}
	}

	/// <summary>
	/// Public so that iTween's onupdate message can reach it by name.
	/// </summary>
	public void SetContributeAmount(float amount)
	{
		this.contribution.fillAmount = amount;
	}
}
