/*
 * Keeps a selection of data items over a scrollable list of ScrollSelectListNode rows and pushes
 * that selection to the visible nodes. Changes go through UpdateSelect or UpdateSelects, which
 * edit selectList and then call UpdateNodesView to enable, select or disable each node. A maxCount
 * of 0 means there is no limit. Nodes receive this controller when they are laid out in
 * OnUpdateNode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class ScrollSelectListController : ScrollListController {
	[SerializeField]
	public bool isMulti = false;
	[SerializeField]
	public bool isDisableNoSelect = false;
	protected int maxCount = 0;
	protected List<object> selectList = new List<object>();

	
	public void SetMaxCount(int count){
		maxCount = count;
	}

	public List<object> GetSelectList ()
	{
		return selectList;
	}

	public int GetSelectCount()
	{
		return selectList.Count;
	}

	/// <summary>
	/// With a limit, the result is the room left, e.g. maxCount 3 with 1 selected gives 2; without
	/// one it counts the list data not yet selected.
	/// </summary>
	public int GetSelectableCount()
	{
		if (HasMaxCount()){
			return maxCount - GetSelectCount();
		}
		return GetList().Count - GetSelectCount();
	}

	public void Clear()
	{
		selectList.Clear();
	}

	public void ClearList()
	{
		Clear();
		ResetNodes();
	}

	public void RefreshList()
	{
		ResetNodes();
	}

	public void ReleaseAll()
	{
		Clear();
		UpdateNodesView(true);
	}

	public void UpdateSelects(System.Collections.IList updateDatas)
	{
		// Only items still present in GetList are kept, so selections for data no longer in the
		// list are dropped.
		selectList = updateDatas.Cast<object>().Where(d => GetList().Contains(d)).ToList();
		UpdateNodesView();
	}

	public void UpdateSelect(object data)
	{
		var isSelected = IsSelected(data);
		// With isDisableNoSelect, tapping an already selected item does nothing, so tapping cannot
		// empty the selection.
		if (isSelected && isDisableNoSelect){ return; }

		if (isMulti) {
			if (isSelected) {
				selectList.Remove(data);
			} else {
				selectList.Add(data);
			}
		} else {
			//NOTE:一時的に一つ選択出来るようにしてる
			selectList.Clear();
			// Because the list is cleared first, a second tap on the selected item leaves nothing
			// selected, and a tap on another item replaces the selection.
			if (!isSelected) { selectList.Add(data); }
		}
		UpdateNodesView();
	}

	/// <summary>
	/// Selected nodes are enabled and marked selected. Every other node is cleared and then
	/// re-enabled only while under the limit and already enabled. forceRemove treats every node as
	/// unselected.
	/// </summary>
	protected void UpdateNodesView(bool forceRemove = false)
	{
		foreach(var node in GetNodes()) {
			if (!forceRemove && IsSelected(node.Data)) { 
				node.Enable();
        		node.Select(); 
				continue; 
			}
			node.Remove();
			// Once IsMax holds, unselected nodes are disabled so no further picks can be made.
			if (!IsMax() && node.IsEnable()) {
				node.Enable();
			} else {
				node.Disable();
			}
		}
	}

	protected void ResetNodes()
	{
		foreach(var node in GetNodes()) {
			node.Reset();
		}
	}

	public List<ScrollSelectListNode> GetNodes()
	{
		return GetNodeList<ScrollSelectListNode>();
	}

	public bool IsMax()
	{
		return HasMaxCount() && maxCount <= GetSelectCount();
	}

	public bool IsSelected(object data)
	{
		return selectList.Contains(data);
	}

	public bool IsSelected()
	{
		return selectList.Count > 0;
	}

	public bool HasSelectable()
	{
		return !IsMax() && GetNodes().Any(n => n.CanSelect());
	}

	public bool HasMaxCount()
	{
		return maxCount > 0;
	}

	protected override void OnUpdateNode(int index, GameObject obj)
	{
		obj.GetComponent<ScrollSelectListNode>().SetController(this);
		base.OnUpdateNode(index, obj);
	}
}
