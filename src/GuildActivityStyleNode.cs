using UnityEngine;
using UnityEngine.UI;
using App.Model;

/// <summary>
/// ギルドスタイル選択ノード
/// </summary>
public class GuildActivityStyleNode : ScrollListNode {

  [SerializeField] private Text     title;
  [SerializeField] private Button   button;
  [SerializeField] private GameObject onObject;

	public App.Model.GuildCondition baseData;

	// Use this for initialization
	void Awake () {
		// Selects the row: the popup's OnClickNode moves the marker to it and keeps its index.
		this.button.onClick.AddListener(this.SelectNode);
	}

	// UIの更新
	protected override void UpdateNodeInner( object data ) {
		// The popup matches baseData.id against the initial selection id.
		this.baseData = data as App.Model.GuildCondition;

	 	title.text = baseData.description;
	}

  public void SelectNode (bool enable) {
    this.onObject.SetActive(enable);
  }

}
