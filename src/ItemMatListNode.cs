/*
 * Fills one material row with the item's icon and name, how many are consumed, how many are held
 * now and how many remain afterwards. OnAdd casts its model to ItemMat and passes it to
 * UpdateView.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;
using App.Model;

public class ItemMatListNode : ListNode<ModelBase>
{
	[SerializeField]
	private IconContent iconContent;
	
	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text consumeNumText;
	
	[SerializeField]
	private Text beforeNumText;
	
	[SerializeField]
	private Text afterNumText;
	
	/// <summary>
	/// Item id last drawn; it is -1 before the first draw, so icon and name are set then.
	/// </summary>
	private int itemIdCache = -1;

	public override void OnAdd(ModelBase model)
	{
		base.OnAdd(model);
		
		ItemMat itemMat = model as ItemMat;
		if (itemMat == null)
		{
			Debug.LogError("recipe is null.");
			return;
		}
		
		UpdateView(itemMat);
	}
	
	public void UpdateView(ItemMat mat)
	{
		if (itemIdCache != mat.userItem.Item.id)
		{
			iconContent.SetIconContent(mat.userItem.Item);
			nameText.text = mat.userItem.Item.name;
			itemIdCache = mat.userItem.item_id;
		}
		consumeNumText.text = mat.count.ToString();
		
		// Held minus consumed, e.g. 3 held and 5 needed gives -2, which turns both counts red.
		int afterCount = mat.userItem.count - mat.count;
		beforeNumText.text = mat.userItem.count.ToString();
		afterNumText.text = afterCount.ToString();
		afterNumText.color = (afterCount >= 0) ? Color.white : Color.red;
		consumeNumText.color = (afterCount >= 0) ? Color.white : Color.red;
	}
}
