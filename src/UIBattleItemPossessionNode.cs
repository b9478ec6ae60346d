/*
 * Fills an item row with name, icon and count; it does nothing when the item or any of the three
 * serialized references is null, leaving whatever was shown before.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using Icon = UI.Parts.Common.Icon;

public class UIBattleItemPossessionNode : MonoBehaviour {
	[SerializeField]
	protected Text textItemName;
	[SerializeField]
	protected Text textItemCount;
	[SerializeField]
	protected Icon.IconBase	iconItem;
    /// <summary>
    /// ルーレット画面に所持アイテムの表示を行います
    /// </summary>
    /// <param name="item">アイテム</param>
    /// <param name="count">数量</param>
    public void SetupView(Item item, int count)
    {
        if (textItemName == null || textItemCount == null || iconItem == null || item == null)
        {
            return;
        }
        textItemName.text = item.name;
        iconItem.SetIcon(item);
        this.textItemCount.text = count.ToString();
    }
}
