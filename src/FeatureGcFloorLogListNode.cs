/*
 * Shows one App.Model.GcFloorLog row: the floor name and its close date as month/day and 24-hour
 * time. Data of any other type leaves the row unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FeatureGcFloorLogListNode : ScrollListNode {
	#region Object Method
	[SerializeField]
	private Text floorNameText;
	[SerializeField]
	private Text dateText;
	#endregion
	
	#region Override Method
	protected override void UpdateNodeInner(object data) {
		var gcFloorLogModel = data as App.Model.GcFloorLog;
		if ( null == gcFloorLogModel ) {
			return;
		}
		
		this.floorNameText.text = gcFloorLogModel.floor_name;
		this.dateText.text = gcFloorLogModel.close_date.ToString( "MM/dd HH:mm:ss" );
	}
	#endregion
}
