using UnityEngine;
using App.Model;

/// <summary>
/// Base for list entries that hold an id and the controller that owns them.
/// </summary>
public abstract class ListNode<TData>
	: MonoBehaviour
	, IListNode<TData>
	where TData: class
{
	#region IListNode
	/// <summary>
	/// ノードのID.
	/// </summary>
	public int id { get; protected set; }
	/// <summary>
	/// ノードを管理しているコントローラー.
	/// </summary>
	public ListController<TData> controller { get; protected set; }
	/// <summary>
	/// ノードのIDを設定.
	/// </summary>
	/// <param name="id"></param>
	public void SetId(int id)
	{
		this.id = id;
	}
	/// <summary>
	/// ノードを管理するコントローラーを登録.
	/// </summary>
	/// <param name="ctrl"></param>
	public void SetListController(ListController<TData> ctrl)
	{
		this.controller = ctrl;
	}
	/// <summary>
	/// ノードにデータを登録した際に呼ばれる.
	/// </summary>
	/// <param name="data"></param>
	public virtual void OnAdd(TData data)
	{
	}
	/// <summary>
	/// ノードを開放される時に呼ばれる.
	/// </summary>
	public virtual void OnRemove()
	{
		// Clears the link so a released node no longer reports to its old controller.
		this.id	= 0;
		this.controller = null;
	}
	/// <summary>
	/// ノードを選択した時に呼ばれる.
	/// </summary>
	public virtual void OnClick()
	{
		// Throws if called after OnRemove, since controller is then null.
		this.controller.onClickNode(this.id);
	}
	#endregion IListNode
}
