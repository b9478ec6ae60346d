using UnityEngine;
using UnityEngine.UI;
using App.Model;

/// <summary>
/// List node for one present in PresentPopup: its name, count, message, expiry and icon; its
/// receive button selects the node, and PresentPopup receives that present.
/// </summary>
public class PresentListNode : ScrollListNode
{
	[SerializeField]
	private Text nameText;
	[SerializeField]
	private Text countText;
	[SerializeField]
	private Text messageText;
	[SerializeField]
	private Text expiryText;
	[SerializeField]
	private UI.Parts.Common.Icon.IconBase iconBase;
	[SerializeField]
	private Button receiveButton;

	private void Awake()
	{
		receiveButton.onClick.AddListener(SelectNode);
	}

	protected override void UpdateNodeInner(object data)
	{
		var present = data as Present;
		var receivable = present.CreateReceivable();
		nameText.text = receivable.GetName();
		countText.text = present.count.ToString();
		messageText.text = present.message;
		expiryText.text = present.GetExpiry();
		receivable.SetIcon(iconBase);
	}
}
