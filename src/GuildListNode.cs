/*
 * Fills a guild row from an App.Model.GuildInfo: its level, name, member count against the
 * guild_member_max constant, attack style description and icon. It keeps the model in a protected
 * field for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildListNode : ScrollListNode {
	protected App.Model.GuildInfo guildInfoModel;

	[SerializeField] private UI.Parts.Common.Icon.IconBase icon; // ギルドアイコン
	[SerializeField] private Text level; // レベル
	[SerializeField] private Text guildName; // ギルド名
	[SerializeField] private Text style; // 攻略スタイル
	[SerializeField] private Text memberNum; // メンバー数
	[SerializeField] private Text memberMax; // メンバー数
	[SerializeField] private Button selectButton; // 選択ボタン

	private void Awake () {
		// Clicking the row selects this node.
		selectButton.onClick.AddListener (SelectNode);
	}

	/// <summary>
	/// ノードを更新
	/// </summary>
	protected override void UpdateNodeInner(object obj) {
		guildInfoModel = obj as App.Model.GuildInfo;

		level.text = guildInfoModel.condition_level.ToString();
		guildName.text = guildInfoModel.name;
		memberNum.text = guildInfoModel.member_count.ToString ();
		// The maximum comes from the constant table, with 0 as the fallback, not from the guild
		// data.
		memberMax.text = App.Data.Constant.GetIntValue ("guild_member_max", 0).ToString();
		style.text = App.Data.GuildCondition.GetFirstDataDescription(1, guildInfoModel.condition_style_id);
		// The icon is set only for enabled ids; an invalid id leaves the icon the node already
		// showed.
		if (App.Data.Icon.IsEnableId (guildInfoModel.series_icon_id)) {
			icon.SetIcon (guildInfoModel.series_icon_id);
		}
	}
}
