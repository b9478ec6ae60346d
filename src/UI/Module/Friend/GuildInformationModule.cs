/*
 * Shows one guild's details and member list in a two-tab panel, and handles what the viewer can do
 * from it: apply to the guild or accept a scout, confirm a guild master change, and open the
 * board, shop, ranking web view or a member's profile. Initialize wires the tab and list
 * callbacks; Init stores the guild and selects the information tab; SetInfo then sets owner or
 * other mode, fills the view and may prompt for a master change. One isRequest flag is shared by
 * the actions: each handler returns early while it is set and sets it before starting. It is
 * cleared on failure or in a popup close callback, so one action runs at a time. Popups are
 * created on first use, reused, and destroyed by Release.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using App.Service;
using App.Model;
using UI.Module.Guild;
using UI.Module.MyData;
using UI.Parts.Common.Icon;

namespace UI.Module.Friend
{
	public class GuildInformationModule : ModuleBase
	{
		/// <summary>
		/// Owner shows the owner button group; Other shows the other group, where the apply
		/// button's label and state depend on scout and application status.
		/// </summary>
		public enum Mode
		{
			Owner,
			Other,
		}

		/// <summary>
		/// Values are cast to int and used as tab indexes with tabButtonController, so Information
		/// is 1 and Member is 2. OnChangeTab has no case for None and leaves both panels unchanged.
		/// </summary>
		public enum Tab
		{
			None,
			Information,
			Member
		}

		[SerializeField]
		private TabButtonController tabButtonController = null;

		[SerializeField]
		private GuildMemberListController scrollListController;

		[SerializeField]
		private GameObject subTitle;

		[SerializeField]
		private GameObject guildInformation;

		[SerializeField]
		private GameObject guildMember;

		[SerializeField]
		private GuildSearchListModule guildSearchListModuleScript;
		
		[SerializeField]
		private GuildBuffListModule guildBuffListModuleScript;

		[SerializeField]
		private IconBase icon;

		[SerializeField]
		private Text level;

		[SerializeField]
		private Text guildName;

		[SerializeField]
		private Text style;

		[SerializeField]
		private Text memberNum;

		[SerializeField]
		private Text memberMax;

		[SerializeField]
		private Text comment;

		[SerializeField]
		private GameObject gildOwnerButtons;

		[SerializeField]
		private GameObject gildOtherButtons;

		[SerializeField]
		private Button applyButton;

		[SerializeField]
		private Text applyButtonText;

		/// <summary>
		/// Called by OnCancelButton with the current guildCommon after the module has hidden
		/// itself.
		/// </summary>
		private Action<GuildCommon> onCancelButtonCallback;

		public Action<GuildCommon> OnCancelButtonCallback
		{
			set
			{
				onCancelButtonCallback = value;
			}
		}

		private GuildService guildService = new GuildService();

		private UserService userService = new UserService();

		/// <summary>
		/// The popup fields stay null until first use, are reused afterwards, and are destroyed and
		/// nulled by Release.
		/// </summary>
		private GuildBoardPopup guildBoardPopup;

		private GuildBoardTermsPopup guildBoardTermsPopup;

		private Mode guildMode;

		private GuildCommon guildCommon;

		private ConfirmPopup commonPopup;

		private UserProfilePopup userProfilePopup;

		/// <summary>
		/// Busy flag for every user action. Any path that sets it must clear it, or all buttons
		/// stay dead.
		/// </summary>
		private bool isRequest = false;

		public override void Initialize ()
		{
			// Repeated calls are no-ops, so the callbacks are wired only once.
			if (IsInitialize) {
				return;
			}

			base.Initialize();

			guildBuffListModuleScript.Initialize();
			// The member maximum comes from the constant table and is written only here;
			// UpdateView never refreshes it.
			memberMax.text = App.Data.Constant.GetIntValue("guild_member_max").ToString();

			tabButtonController.Initialize();
			tabButtonController.OnChangeSelect = OnChangeTab;

			scrollListController.Initialize (null);
			scrollListController.onSelectNode = OnClickNode;
		}

		/// <summary>
		/// Nulling each field after Destroy makes the next use create a fresh popup instead of
		/// touching a destroyed object.
		/// </summary>
		public void Release()
		{
			if (guildBoardPopup != null)
			{
				guildBoardPopup.Release();
				Destroy(guildBoardPopup.gameObject);
				guildBoardPopup = null;
			}

			if (guildBoardTermsPopup != null)
			{
				Destroy(guildBoardTermsPopup.gameObject);
				guildBoardTermsPopup = null;
			}

			if (commonPopup != null) {
				Destroy (commonPopup.gameObject);
				commonPopup = null;
			}

			if (userProfilePopup != null) {
				Destroy (userProfilePopup.gameObject);
				userProfilePopup = null;
			}
		}

		/// <summary>
		/// Only stores the guild. The header and buttons are filled later, when SetInfo calls
		/// UpdateView.
		/// </summary>
		public void Init (GuildCommon guild)
		{
			guildCommon = guild;
			tabButtonController.SelectTab ((int)Tab.Information);
		}

		public void SetInfo (Mode mode)
		{
			// Set before UpdateView, because UpdateView picks the button group from guildMode.
			guildMode = mode;
			UpdateView ();

			if (guildCommon != null && guildCommon.IsChangeMaster ()) {
				ChangeGuildMasterConfirm ();
				// Clears the flag right after the prompt opens, whatever the answer, so the prompt
				// appears only once for this guild.
				guildCommon.ChangeMasterOff ();
			}
		}

		void OnChangeTab ( int lastTab, int currentTab )
		{
			switch ((Tab)currentTab)
			{
			case Tab.Information:
				guildInformation.SetActive(true);
				guildMember.SetActive(false);
				break;
			case Tab.Member:
				guildInformation.SetActive (false);
				guildMember.SetActive (true);
				// The member list reloads from its first page every time the Member tab is
				// selected.
				UpdateList ();
				break;
			}
		}

		public void UpdateList ()
		{
            if (guildCommon == null || guildCommon.guildInfo == null)
            {
				return;
			}

			// Restarts pagination for this guild's id. Does nothing while the guild or its info is
			// missing.
			scrollListController.InitPagination (guildCommon.guildInfo.id, GuildMemberListController.ListType.Normal);
		}

		public void UpdateView ()
		{
			if (guildCommon == null || guildCommon.guildInfo == null) {
				return;
			}

			level.text = guildCommon.guildInfo.condition_level.ToString ();
			guildName.text = guildCommon.guildInfo.name;
			memberNum.text = guildCommon.guildInfo.member_count.ToString ();
			comment.text = guildCommon.guildInfo.comment;
			style.text = App.Data.GuildCondition.GetFirstDataDescription(App.Model.GuildCondition.TYPE_STYLE, guildCommon.guildInfo.condition_style_id);

			// The icon is replaced only for a valid id; otherwise the previous icon stays.
			if (App.Data.Icon.IsEnableId (guildCommon.guildInfo.series_icon_id)) {
				icon.SetIcon(guildCommon.guildInfo.series_icon_id);
			}

			guildBuffListModuleScript.SetGuildBuff (guildCommon.guildAbilitys);

			switch (guildMode) {
			case Mode.Owner:
				gildOwnerButtons.SetActive (true);
				gildOtherButtons.SetActive (false);
				break;
			case Mode.Other:
				gildOwnerButtons.SetActive (false);
				gildOtherButtons.SetActive (true);
				// A scout takes priority. If isScout is true, the button is enabled with the scout
				// label even when an application is already pending.
				if (guildCommon.isScout) {
					applyButtonText.text = LocaleTextManager.Instance.GetText("GUILD_INFORMATION_APPLY_BUTTON_SCOUT");
					applyButtonText.color = Color.white;
					applyButton.interactable = true;
				} else if (guildCommon.guildState.IsGuildAppy (guildCommon.guildInfo.id)) {
					applyButtonText.text = LocaleTextManager.Instance.GetText("GUILD_INFORMATION_APPLY_BUTTON_DISABLE");
					applyButtonText.color = Color.gray;
					applyButton.interactable = false;
				} else {
					applyButtonText.text = LocaleTextManager.Instance.GetText("GUILD_INFORMATION_APPLY_BUTTON_ENABLE");
					applyButtonText.color = Color.white;
					applyButton.interactable = true;
				}
				break;
			}

			// Hidden while the panel shows; OnCancelButton turns it back on.
			subTitle.SetActive (false);
		}

		public void ChangeGuildMasterConfirm ()
		{
			if (guildCommon == null || guildCommon.guildInfo == null) {
				return;
			}

			if (isRequest) {
				return;
			}

			// Stays set through the Yes path until the result popup closes; only No clears it
			// here.
			isRequest = true;

			if (commonPopup == null) {
				commonPopup = ModuleFactory.CreateModule<ConfirmPopup> ();
			}

			Hashtable data = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.SimpleConfirm);
			data.Add (ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_CHANGE_MASTER_CONFIRM_POPUP_TEXT"));
			SceneManager.Instance.AddPopup (commonPopup
			              , LocaleTextManager.Instance.GetText("GUILD_INFORMATION_CHANGE_MASTER_CONFIRM_POPUP_TITLE")
				, (Popup) => {
					if (commonPopup.IsYes()) {
						StartCoroutine (ChangeGuildMasterRequest ());
					}
					else {
						isRequest = false;
					}
				}
				, data
			);
		}

		private IEnumerator ChangeGuildMasterRequest ()
		{
			// Asks for master permission for the own user's uid.
			yield return StartCoroutine (guildService.RequestGuildPermission ((int)UserData.OwnUser.uid, "master"));

			App.Service.CommonResponse response = guildService.GuildCommonResponse;

			if (response == null || response.IsError)
			{
				isRequest = false;
				yield break;
			}

			// Updates the local state to match the server, so no refetch is needed.
			guildCommon.guildState.type = "master";

			// Reuses commonPopup, which was created by ChangeGuildMasterConfirm.
			ShowChangeGuildMasterPopup ();
		}

		private void ShowChangeGuildMasterPopup ()
		{
			Hashtable data = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.SimpleMessage);
			data.Add (ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			data.Add (ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_CHANGE_MASTER_POPUP_TEXT"));
			SceneManager.Instance.AddPopup (commonPopup
			              , LocaleTextManager.Instance.GetText("GUILD_INFORMATION_CHANGE_MASTER_POPUP_TITLE")
				, (Popup) => {
					isRequest = false;
				}
				, data
			);
		}

		public void OnApplyButton ()
		{
            if (guildCommon == null || guildCommon.guildInfo == null)
            {
                return;
            }

			if (isRequest) {
				return;
			}

			isRequest = true;

			// A scout is answered with a scout confirm; otherwise a normal application is sent.
			// Both go to GuildApplyCommonResult.
			if (guildCommon.isScout) {
				StartCoroutine (GuildScoutConfirmRequest(guildCommon.guildInfo));
			} else {
				StartCoroutine (GuildApplyRequest(guildCommon.guildInfo));
			}
		}

		private IEnumerator GuildApplyRequest (GuildInfo guildInfo)
		{
			// In a Unity coroutine, yielding the service's enumerator runs it nested, so the
			// response is read only after the request finishes.
			yield return guildService.RequestGuildApply (guildInfo.id);
			GuildApplyCommonResult (guildService.GuildInfoResponse);
		}

		private IEnumerator GuildScoutConfirmRequest (GuildInfo guildInfo)
		{
			yield return guildService.RequestGuildScoutConfirm (guildInfo.id);
			GuildApplyCommonResult (guildService.GuildInfoResponse);
		}

		private void GuildApplyCommonResult (GuildService.ResponseGuildInfo response)
		{
			if (response == null || response.IsError)
			{
				isRequest = false;
				// Errors without IsErrorReturn only clear the flag and leave the panel open.
				if (response != null && response.IsErrorReturn) {
					if (response.ErrorCode == 25516) {
						// With updateAction set, it is called with null and the panel is not
						// closed. Without it, a warning is logged and the panel closes.
						if (guildCommon.updateAction != null) {
							guildCommon.updateAction (null);
							return;
						} else {
							Debug.LogWarning ("guild scout confirm error : guild joined. can't change guild top");
						}
					} else if (response.ErrorCode == 25517) {
						// Clearing isScout before closing makes a later UpdateView show the normal
						// apply button.
						guildCommon.isScout = false;
					}
					OnCancelButton ();
				}
				return;
			}

			// A guild in the response means the user joined at once. The join is recorded on the
			// own user, and a new GuildCommon is built that keeps the same updateAction.
			if (response.guild != null) {
				UserData.OwnUser.SetJoinGuild(response.guild);
				GuildCommon joinGuild = GuildCommon.Create (response.guild_member, response.guild, response.change_master, response.guild_abilities, guildCommon.updateAction);
				ShowJoinConfirmPopup (joinGuild);
			} else {
				// Otherwise the application is pending. guildState is refreshed from the returned
				// member data, so a later UpdateView reflects it.
				guildCommon.guildState.Copy (response.guild_member);
				ShowApplyConfirmPopup ();
			}
		}

		private void ShowApplyConfirmPopup ()
		{
			if (commonPopup == null) {
				commonPopup = ModuleFactory.CreateModule<ConfirmPopup> ();
			}

			Hashtable data = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.SimpleMessage);
			data.Add (ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			data.Add (ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_APPLY_POPUP_TEXT"));
			SceneManager.Instance.AddPopup (commonPopup
				, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_APPLY_POPUP_TITLE")
				, (Popup) => {
					// Cleared before OnCancelButton, which would otherwise return early on the
					// still-set flag and leave the panel open.
					isRequest = false;
					OnCancelButton ();
				}
				, data
			);
		}

		private void ShowJoinConfirmPopup (GuildCommon joinGuild)
		{
			if (commonPopup == null) {
				commonPopup = ModuleFactory.CreateModule<ConfirmPopup> ();
			}

			Hashtable data = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.SimpleMessage);
			data.Add (ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			data.Add (ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_FREE_JOIN_POPUP_TEXT"));
			SceneManager.Instance.AddPopup (commonPopup
				, LocaleTextManager.Instance.GetText("GUILD_INFORMATION_FREE_JOIN_POPUP_TITLE")
				, (Popup) => {
					isRequest = false;
					// The joined guild's update runs only after the user closes the message.
					joinGuild.UpdateGuild ();
				}
				, data
			);
		}

		public void OnCancelButton ()
		{
			// Closing is refused while an action is in flight.
			if (isRequest) {
				return;
			}

			gameObject.SetActive (false);
			subTitle.SetActive (true);

			if (onCancelButtonCallback != null) {
				onCancelButtonCallback(guildCommon);
			}
		}

		public void OnShopButton ()
		{
			if (isRequest) {
				return;
			}

			// Not cleared here; it blocks further taps while the scene changes.
			isRequest = true;

			Hashtable nextDatas = new Hashtable();
			// The shop opens in guild mode and is told to return to MyPage with the friend popup
			// open.
			nextDatas.Add(ShopPackage.Keys.IsGuildShop.ToString(), true);
			nextDatas.Add (ShopPackage.Keys.ReturnScene, new SceneTransitionData (
				SceneLabel.MyPage,
				new Hashtable (){
					{ MyPagePackage.Keys.FriendPopup, true },
				}
			));
			SceneManager.Instance.NextScene (SceneLabel.Shop, true, TransitionEffect.EffectType.None, nextDatas, false);
		}

		public void OnBoardButton ()
		{
			if (isRequest)
			{
				return;
			}
			
			isRequest = true;

			// The terms popup appears only until the user agrees once. Agreement is stored on the
			// own user, so later taps go straight to the board.
			if (UserData.OwnUser.termbbs_accepted)
			{
				ShowGuildBoard();
			}
			else
			{
				if (guildBoardTermsPopup == null)
				{
					guildBoardTermsPopup = ModuleFactory.CreateModule<GuildBoardTermsPopup>();
				}
				
				SceneManager.Instance.AddPopup(guildBoardTermsPopup, string.Empty,
					(Popup) =>
					{
						var popup = Popup as GuildBoardTermsPopup;
						
						if (popup.IsAgreed)
						{
							UserData.OwnUser.termbbs_accepted = true;
							ShowGuildBoard();
						}
						else
						{
							// Declining clears the flag so the button works again.
							isRequest = false;
						}
					} );
			}
		}

		private void ShowGuildBoard()
		{
			if (guildBoardPopup == null)
			{
				guildBoardPopup = ModuleFactory.CreateModule<GuildBoardPopup>();
			}

			SceneManager.Instance.AddPopup(guildBoardPopup, string.Empty,
				(Popup) => { isRequest = false; });
		}

		private void OnClickNode ( int index, object obj, ScrollListNode node)
		{
			if (isRequest) {
				return;
			}
			isRequest = true;
			// The node payload is cast with as, so a payload that is not a GuildMemberInfo arrives
			// as null.
			StartCoroutine (GuildMemberProfileRequest (obj as GuildMemberInfo));
		}

		private IEnumerator GuildMemberProfileRequest (GuildMemberInfo guildMemberInfo)
		{
			yield return StartCoroutine (userService.RequestProfile (guildMemberInfo.uid));

            App.Service.ResponseProfile response = userService.ResponseProfile;

			if (response == null || response.IsError) {
				// On an error return the member list is reloaded before the flag is cleared.
				if (response != null && response.IsErrorReturn) {
					UpdateList ();
				}
				isRequest = false;
				yield break;
			}

			if (userProfilePopup == null) {
				userProfilePopup = ModuleFactory.CreateModule<UserProfilePopup> ();
			}

			var datas = new Hashtable ();
			datas.Add (UserProfilePopup.Keys.Profile, response.profile);

			// No close callback is passed; the flag is cleared as soon as the popup is added.
			SceneManager.Instance.AddPopup (userProfilePopup, datas, null);

			isRequest = false;
		}

		public void OnRankingButton()
		{
			// Taps are ignored during a scene change, before the busy flag is checked.
			if (SceneManager.Instance.IsSceneChanging) {
				return;
			}

			if (isRequest) {
				return;
			}
				
			isRequest = true;
				
			SceneManager.Instance.ShowWebviewRelativeUrl("webview/guild/dailyranking", () =>
			{
				// The web view's close callback releases the busy flag.
				isRequest = false;
			});
		}
	}
}
