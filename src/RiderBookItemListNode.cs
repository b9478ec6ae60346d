/*
 * Cell in a rider book grid that shows either an available or an unavailable layout for one unit
 * and passes that unit back on click. Only available units get an icon, built from a rider created
 * from the unit.
 */
using System;
using App.Core;
using App.Model;
using Resource;
using UI.Parts;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

public class RiderBookItemListNode
	: MonoBehaviour
{
	[SerializeField] private GameObject availableContent;
	[SerializeField] private GameObject unavailableContent;

	[SerializeField] private IconContent riderIconContent;

	protected Action<Unit> onClickItem;
	protected Unit unit;

	public void Initialize(Unit unitData, bool available, Action<Unit> onClickItem = null)
	{
		// Null data returns before any assignment, so the previous callback, unit and layout stay
		// as they were.
		if (unitData == null)
		{
			Debug.LogError("Unit data is invalid!");
			return;
		}

		this.onClickItem = onClickItem;

		this.unit = unitData;

		this.availableContent.SetActive(available);
		this.unavailableContent.SetActive(!available);

		if (available)
		{
			var userRider = UserRider.CreateFromUnit(unitData, 1);
			this.riderIconContent.SetIconContent(userRider);
		}
	}

	public void OnClick()
	{
		// Clicks do nothing until Initialize has supplied a callback.
		if (this.onClickItem != null)
		{
			this.onClickItem(this.unit);
		}
	}


}
