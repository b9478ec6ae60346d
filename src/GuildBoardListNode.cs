/*
 * Shows one guild board entry by activating the message view for its kind (own, other's or
 * activity) and drawing the entry there.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Parts;

public class GuildBoardListNode : ScrollListNode {
	[SerializeField]
	private Button button;
	[SerializeField]
	private GuildBoardMessage myMessage;
	[SerializeField]
	private GuildBoardMessage otherMessage;
	[SerializeField]
	private GuildBoardMessage activity;

	private void Awake () {
		this.button.onClick.AddListener (this.SelectNode);
	}

	protected override void UpdateNodeInner(object data) {
		var board = data as App.Model.GuildBoard;

		// Activity entries cannot be clicked; clicks on other entries select the node through the
		// Awake listener.
		this.button.interactable = !board.IsActivity();
		myMessage.gameObject.SetActive(board.IsOwner());
		otherMessage.gameObject.SetActive(board.IsOther());
		activity.gameObject.SetActive(board.IsActivity());

		// Only the first matching kind is drawn, so an entry that passes several checks is drawn
		// once.
		if(board.IsOwner()){
			myMessage.Draw(board);
		}
		else if(board.IsOther()){
			otherMessage.Draw(board);
		}
		else if(board.IsActivity()){
			activity.Draw(board);
		}
	}
}
