/// <summary>
/// A list entry that a ListController fills: it is told its controller and id, gets its data on
/// add, is cleared on remove, and reports clicks.
/// </summary>
public interface IListNode<TData> where TData : class
{
	int id { get; }
	ListController<TData> controller { get; }
	void SetId(int id);
	void SetListController(ListController<TData> ctrl);
	void OnAdd(TData data);
	void OnRemove();
	void OnClick();
}
