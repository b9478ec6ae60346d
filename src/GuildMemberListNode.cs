/*
 * Fills one guild member row and shows the status label and action buttons that fit the list type.
 * UpdateNodeInner stores the member model. Each public button handler passes that stored model to
 * its callback if one is assigned, so a handler acts on the member last drawn. listType is read on
 * every update, so it must be set before the node is drawn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Friend;

public class GuildMemberListNode : ScrollListNode {
/// <summary>
/// リストの種類
/// </summary>
	public GuildMemberListController.ListType listType;
/// <summary>
/// コールバック関連
/// </summary>
	public Action<App.Model.GuildMemberInfo> onJoinButton;
	public Action<App.Model.GuildMemberInfo> onRejectButton;
	public Action<App.Model.GuildMemberInfo> onExpulsionRejectButton;
	public Action<App.Model.GuildMemberInfo> onAppointmentButton;
	public Action<App.Model.GuildMemberInfo> onDismissButton;
/// <summary>
/// モデル
/// </summary>
	protected App.Model.GuildMemberInfo guildMemberInfoModel;
/// <summary>
/// UI構築
/// </summary>	
	[SerializeField] private Text level; // レベル
	[SerializeField] private Text nameLabel; // ユーザー名
	[SerializeField] private UI.Parts.Common.Icon.IconBase icon; // ユニットアイコン
	[SerializeField] private UI.Parts.Common.Icon.IconBase seriesIcon; // 属性アイコン
	[SerializeField] private Button selectButton; // 選択ボタン
	[SerializeField] private Text time; // 最終ログイン
/// <summary>
/// ステータスラベル
/// </summary>
	[SerializeField] private GameObject statusLabelMaster; // マスターラベル
	[SerializeField] private GameObject statusLabelSubmaster; // サブマスラベル
	[SerializeField] private GameObject commonDisp; // 切り替え共通
	[SerializeField] private GameObject joinConfirmButtons; // 参加確認表示
	[SerializeField] private GameObject expulsionRejectButtons; // 追放否認確認表示
	[SerializeField] private GameObject authorityButtons; // 権限操作表示
	[SerializeField] private GameObject appointmentButton; // 任命ボタン
	[SerializeField] private GameObject dismissButton; // 解任ボタン
	[SerializeField] private GameObject expulsionRejectButton; // 追放否認ボタン

	private void Awake () {
		selectButton.onClick.AddListener (SelectNode);
	}

	/// <summary>
	/// ノードを更新
	/// </summary>
	protected override void UpdateNodeInner(object obj) {
		// The model is kept so the button handlers can pass it on later.
		guildMemberInfoModel = obj as App.Model.GuildMemberInfo;

		level.text = guildMemberInfoModel.level.ToString();
		nameLabel.text = guildMemberInfoModel.name;
		time.text = guildMemberInfoModel.LastLoginText;
		seriesIcon.SetIcon (guildMemberInfoModel.icon_id);

		// The unit icon is drawn from a temporary UserRider that carries only the member's unit
		// id.
		App.Model.UserRider icondummy = new App.Model.UserRider();
		icondummy.unit_id = guildMemberInfoModel.GetUnitId();
		icon.SetIcon (icondummy);
		
		// True for the logged-in user's own row; that row never gets appointment, dismiss or
		// expulsion buttons.
		bool self = guildMemberInfoModel.uid == UserData.OwnUser.uid; 

/// <summary>
/// ステータスラベル
/// </summary>
		if(guildMemberInfoModel.IsMaster()){
			statusLabelMaster.SetActive(true);
			statusLabelSubmaster.SetActive(false);
		}
		else if(guildMemberInfoModel.IsSubmaster()){
			statusLabelMaster.SetActive(false);
			statusLabelSubmaster.SetActive(true);
		}
		else {
			statusLabelMaster.SetActive(false);
			statusLabelSubmaster.SetActive(false);
		}
/// <summary>
/// 切り替え用
/// </summary>
		commonDisp.SetActive(true);
		joinConfirmButtons.SetActive(false);
		expulsionRejectButtons.SetActive(false);
		authorityButtons.SetActive(false);

		switch(listType){
		case GuildMemberListController.ListType.None:
		case GuildMemberListController.ListType.Normal:
			break;
		case GuildMemberListController.ListType.Authority:
			authorityButtons.SetActive(true);
			// Master or self gets no buttons, a submaster gets dismiss only, and any other member
			// gets appoint only.
			if(guildMemberInfoModel.IsMaster() || self){
				appointmentButton.SetActive(false);
				dismissButton.SetActive(false);
			}
			else if(guildMemberInfoModel.IsSubmaster()){
				appointmentButton.SetActive(false);
				dismissButton.SetActive(true);
			}
			else {
				appointmentButton.SetActive(true);
				dismissButton.SetActive(false);
			}
			break;
		case GuildMemberListController.ListType.ExpulsionReject:
			// While App.Data.Quest.IsGuildFeature is true, the expulsion buttons are gray in every
			// state. Otherwise they are white, and pressed shows 200/255 gray.
			bool isBattle = App.Data.Quest.IsGuildFeature ();
			// The Button is read from the group object, not from the single expulsionRejectButton.
			var button = expulsionRejectButtons.GetComponent<UnityEngine.UI.Button>();
			var color = button.colors;
			color.normalColor = isBattle ? Color.gray : Color.white;
			color.highlightedColor = isBattle ? Color.gray : Color.white;
			color.pressedColor = isBattle ? Color.gray : new Color(200f / 255, 200f / 255, 200f / 255);
			button.colors = color;
			
			expulsionRejectButtons.SetActive(true);
			if(guildMemberInfoModel.IsMaster() || self){
				expulsionRejectButton.SetActive (false);
			}
			else {
				expulsionRejectButton.SetActive (true);
			}
			break;
		case GuildMemberListController.ListType.JoinConfirm:
			// Join confirmation shows its buttons for every member, with no master or self check.
			joinConfirmButtons.SetActive(true);
			break;
		}
	}
	/*
	 * ギルド参加を認める
	 */
	public void OnJoinButton(){
		// Each handler does nothing when its callback is unset.
		if (onJoinButton != null) {
			onJoinButton (guildMemberInfoModel);
		}
	}
	/*
	 * ギルド参加 拒否
	 */
	public void OnRejectButton(){
		if (onRejectButton != null) {
			onRejectButton (guildMemberInfoModel);
		}
	}
	/*
	 * ギルド追放を受理
	 */
	public void OnExpulsionRejectButton(){
		if(onExpulsionRejectButton != null){
			onExpulsionRejectButton(guildMemberInfoModel);
		}
	}
	public void OnAppointmentButton(){
		if(onAppointmentButton != null){
			onAppointmentButton(guildMemberInfoModel);
		}
	}
	public void OnDismissButton(){
		if(onDismissButton != null){
			onDismissButton(guildMemberInfoModel);
		}
	}
}
