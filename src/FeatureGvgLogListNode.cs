/*
 * Fills a guild battle log row from a MatchLog. It shows exactly one of the win or lose images,
 * the day through the localized NTH_DAY format, the opponent guild name and both sides' Ep.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ギルドバトルのログ
/// </summary>
public class FeatureGvgLogListNode : ScrollListNode {
	[SerializeField]
	private Text dateText; // 日時
	[SerializeField]
	private Text guildNameText; // 対戦相手のギルド名
	[SerializeField]
	private Image win; // 勝利
	[SerializeField]
	private Image lose; // 敗北
	[SerializeField]
	private Text epText; // Ep
	[SerializeField]
	private Text targetEpText; // 相手 Ep
	
	#region Override Method
	protected override void UpdateNodeInner(object data) {
		var log = data as App.Model.GvgMatch.MatchLog;
		this.win.gameObject.SetActive(log.IsWin ());
		this.lose.gameObject.SetActive(!log.IsWin ());
		// The NTH_DAY text needs a {0} placeholder, which receives log.day.
		this.dateText.text = string.Format (Singleton<LocaleTextManager>.Instance.GetText ("NTH_DAY"), log.day);
		this.guildNameText.text = log.target_guild_name;
		this.epText.text = log.ep.ToString();
		this.targetEpText.text = log.target_ep.ToString();
	}
	#endregion
}
