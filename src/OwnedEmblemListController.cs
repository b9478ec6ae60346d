/*
 * Scroll list controller that owns one EmblemNewIconChecker and exposes its load, query, mark and
 * save calls to its nodes, so each node can decide whether to show the new badge.
 */
using UnityEngine;

using App.Model.UnitUpdate;

public class OwnedEmblemListController : ScrollListController
{
	public OwnedEmblemListController()
	{}

	public void LoadNewIconChecker()
	{
		newIconChecker.Load();
	}

	public bool IsChecked(EmblemEquip ee)
	{
		return newIconChecker.IsChecked(ee);
	}

	public void Checked(EmblemEquip ee)
	{
		newIconChecker.Checked(ee);
	}

	public void SaveNewIconChecker()
	{
		newIconChecker.Save();
	}

	protected override void  OnUpdateNode(int index, GameObject obj)
	{
		// The node gets this controller before the base update, because the node's UpdateNodeInner
		// reads IsChecked through it.
		obj.GetComponent<OwnedEmblemListNode>().SetController(this);

		base.OnUpdateNode(index, obj);
	}
	
	private EmblemNewIconChecker newIconChecker = new EmblemNewIconChecker();
}
