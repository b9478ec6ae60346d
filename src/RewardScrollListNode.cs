/*
 * Shows one App.Model.Reward in a scroll row and, when clicked, opens an item drop place popup for
 * it. UpdateNodeInner builds a receivable from the reward's type, id and count, fills the text and
 * icon, and looks up the item by the reward id. OnClick passes that item to the popup under the
 * key "Item" and disables the button until the popup closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Rider.Common;

public class RewardScrollListNode : ScrollListNode {
	[SerializeField]
	private ScrollText nameScrollText;
	[SerializeField]
	private Text note;
	[SerializeField]
	private Text num;
	[SerializeField]
	private UI.Parts.Common.Icon.IconBase iconBase;	

	[SerializeField]
	protected Button selectButton;
	
	private App.Model.Item item;
	private ItemDropPlacePopup informationPopup;

	protected override void UpdateNodeInner(object data) {
		var reward = data as App.Model.Reward;
		var receivedReward = App.Receivable.Create(reward.type, reward.id, reward.count);

		this.num.text = receivedReward.Count.ToString();
		if (receivedReward is App.UnitReceivable) {
			this.nameScrollText.SetText(receivedReward.GetTitle());
			this.note.text = string.Empty;
		}
		else{
			this.nameScrollText.SetText(receivedReward.GetName ());
			// Non-unit rewards show the reward's own title as the note, not the receivable's
			// description.
			this.note.text = reward.title;
		}

		// The reward id is looked up as an item key whatever the reward type.
		this.item = App.Data.Item.GetByKey ((int)reward.id);
		receivedReward.SetIcon (this.iconBase);

		nameScrollText.AnimationStart();
	}

	public void OnClick() {
		this.selectButton.enabled = false;
		
		// The popup module is created on the first click and reused on later ones.
		if(informationPopup == null){
			informationPopup = ModuleFactory.CreateModule<UI.Module.Rider.Common.ItemDropPlacePopup>();
		}
		Hashtable ht = new Hashtable();
		ht.Add("Item", item);
		Singleton<SceneManager>.Instance.AddPopup(informationPopup, string.Empty, (popup) => {
			this.selectButton.enabled = true;	
		},CanvasLabel.ForeFront, ht);
	}

	public void OnDestroy() {
		// Destroying the node also destroys the popup it created.
		if(informationPopup != null){
			Destroy(informationPopup.gameObject);
			informationPopup = null;
			this.selectButton.enabled = true;
		}
	}
}
