/*
 * Runs a guild administration screen that has four panels: the administer menu, information
 * editing, the member list and the permission type selection. SetMenu records which panel is
 * active and then calls UpdateView and UpdateList. Button and list-row handlers either switch
 * panels or open a confirm popup. When the user answers yes, a coroutine calls GuildService or
 * UserService, reads the response that service stored, and shows a result popup. One ConfirmPopup
 * instance is reused for the confirm, error and result popups opened here. Call Initialize, then
 * Init with a GuildCommon, before SetMenu.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using UI.Module.Common;
using UI.Module.Common.Popup;

using UI.Module.MyData;

namespace UI.Module.Friend
{
	///////////////////////////////////////////////////
	// クラス定義

	public class GuildAdministerMenuModule : ModuleBase
	{
		/// <summary>
		/// Member list shared by every list type. Initialize wires its row callbacks to the
		/// Execution* handlers below.
		/// </summary>
		[SerializeField]
		GuildMemberListController scrollListController;

        /// <summary>
        /// The four panel roots below. For each MenuMode, UpdateView activates one of them and
        /// deactivates the other three.
        /// </summary>
        [SerializeField]
        GameObject administerMenu;

        [SerializeField]
        GameObject guildMember;

        [SerializeField]
        GameObject guildInfomationEdit;

        [SerializeField]
        GameObject guildPermissionTypeSelect;

        ///////////////////////////////////////////////////
        // 情報表示部分

        [SerializeField]
        GuildInputCommon guildNameInput;

        /// <summary>
        /// The edit-panel controls from here down are filled from guildInfo when InformationEdit
        /// opens, and GuildEditRequest reads them back.
        /// </summary>
        [SerializeField]
        GuildActivityStyleSelect guildActivityStyleSelect;

        [SerializeField]
        GuildInputCommon guildRequestLevelInput;

        [SerializeField]
        GuildInputCommon guildCommentInput;

        [SerializeField]
        GuildRiderSeriesSelect guildRiderSeriesSelect;

        ///////////////////////////////////////////////////
        // ギルド権限設定パーツ

        [SerializeField]
        GuildPermissionTypeSelect guildPermissionTypeSelectScript;
        
        /// <summary>
        /// These buttons are interactable only while guildState.IsMaster() is true, as set in
        /// UpdateView.
        /// </summary>
        [SerializeField]
        Button[] masterButtons;

        /// <summary>
        /// These buttons are interactable only while guildState.IsAdministrator() is true.
        /// </summary>
        [SerializeField]
        Button[] administratorButtons;

        /// <summary>
        /// Shows the destroy wording when IsLastMember() is true and the leave wording otherwise.
        /// </summary>
        [SerializeField]
        Text leaveButtonText;

        /// <summary>
        /// Only this button's colors change while IsGuildFeature() is true. It stays clickable, and
        /// OnLeaveButton shows the blocking message instead.
        /// </summary>
        [SerializeField]
        Button leaveButton;

        [SerializeField]
        GameObject guildInformationMenu;

        ///////////////////////////////////////////////////
        // サービス

        private App.Service.GuildService guildService = new App.Service.GuildService();
		/// <summary>
		/// Each request coroutine leaves its result in a property, either GuildCommonResponse or
		/// ResponseProfile. The code reads that property right after yielding on the coroutine.
		/// </summary>
		private App.Service.UserService userService = new App.Service.UserService();

		///////////////////////////////////////////////////
		// メンバ変数

        private MenuMode menuMode;
        /// <summary>
        /// Kept so that UpdateList calls made after a request reload the same list that was
        /// showing.
        /// </summary>
        private GuildMemberListController.ListType listType;

        /// <summary>
        /// Set by Init. Supplies guildInfo and guildState and the UpdateGuild, LeaveGuild and
        /// JoinSuccess callbacks.
        /// </summary>
        private GuildCommon guildCommon;

        /// <summary>
        /// Signature shared by the *Action coroutines that ShowGuildMemberConfirmPopup starts once
        /// the user confirms.
        /// </summary>
        private delegate IEnumerator GuildMemberCommonAction(App.Model.GuildMemberInfo info);

        /// <summary>
        /// Created on first need and destroyed in Release. ShowErrorPopup, ShowEditSubmitPopup and
        /// the success popups use it without creating it, so an earlier confirm step must have
        /// created it.
        /// </summary>
        private ConfirmPopup commonPopup;

		/// <summary>
		/// Created the first time a member profile is fetched successfully.
		/// </summary>
		private UserProfilePopup userProfilePopup;

        /// <summary>
        /// Busy flag checked by most handlers. It is set when a confirm popup opens or a profile
        /// fetch starts, and each ending branch of that chain clears it. Any branch that misses
        /// clearing it leaves every guarded button inert.
        /// </summary>
        private bool isRequest;

        /// <summary>
        /// Can only be set from outside. OnUserScoutButton calls it, and when it is null that
        /// button does nothing.
        /// </summary>
        public System.Action userSearchAction { private get; set; }

        /// <summary>
        /// Selects which of the four panels UpdateView shows.
        /// </summary>
        public enum MenuMode
        {
            AdministerMenu = 0,
            InformationEdit = 1,
            MemberList = 2,
            PermissionTypeSelect = 3,
        }

        ///////////////////////////////////////////////////
        // 公開メソッド

        /** 
		 * @brief 初期化.
		 */
        public override void Initialize() {
			// Repeated calls return here, so the list callbacks and the input limit are set only
			// once.
			if (IsInitialize)
            {
				return;
            }

			// Calling base.Initialize first is assumed to set IsInitialize, which the guard above
			// relies on.
			base.Initialize();

			// アクティビティスタイルの作成
			guildActivityStyleSelect.Initialize(false);
            
            guildRiderSeriesSelect.Initialize();

            // リストの初期化
            scrollListController.Initialize(null);
			// Clicking a row fetches that member's profile. Each row button below opens a confirm
			// popup through its Execution* handler.
			scrollListController.onSelectNode = OnClickNode;
			scrollListController.onJoinButton = ExecutionJoin;
			scrollListController.onRejectButton = ExecutionReject;
			scrollListController.onExpulsionRejectButton = ExecutionExpulsionReject;
			scrollListController.onAppointmentButton = ExecutionAppointment;
			scrollListController.onDismissButton = ExecutionDismiss;

			// ギルド紹介欄の文字数設定
			guildCommentInput.SetInputLimit(60);

			// The permission selector is initialized once here, but it is given guildCommon each
			// time the PermissionTypeSelect panel opens.
			guildPermissionTypeSelectScript.Initialize();
		}

		/// <summary>
		/// Destroys the lazily created popups and nulls the fields so the next use creates fresh
		/// ones.
		/// </summary>
		public void Release()
		{
			// Releases the series selector first, then destroys only the popups that were actually
			// created.
			guildRiderSeriesSelect.Release();

			if (commonPopup != null)
			{
				Destroy(commonPopup.gameObject);
				commonPopup = null;
			}

			if (userProfilePopup != null)
			{
				Destroy(userProfilePopup.gameObject);
				userProfilePopup = null;
			}
		}

		/// <summary>
		/// Only stores the reference. It must come before SetMenu, because SetMenu, UpdateView and
		/// UpdateList read guildCommon.guildInfo.
		/// </summary>
		public void Init(GuildCommon guild)
		{
			guildCommon = guild;
		}



		/// <summary>
		/// Mode and list type are stored before the null check, so a later direct UpdateView uses
		/// them even if this call bails out.
		/// </summary>
		public void SetMenu(MenuMode mode, GuildMemberListController.ListType type)
		{
            menuMode = mode;
			listType = type;

			// Without guild info, the code asks GuildCommon to refresh and leaves the panels
			// unchanged.
			if (null == guildCommon
				|| null == guildCommon.guildInfo)
			{
				Debug.LogError("guildInfo is null or empty.");

				if (null != guildCommon)
				{
					guildCommon.UpdateGuild();
				}
				return;
			}

			// The list is re-paginated on every mode change. Modes that hide the list pass
			// ListType.None.
			UpdateView();
			UpdateList();
		}

		public void UpdateList()
		{
			// Restarts paging for this guild id with the current listType.
			scrollListController.InitPagination(guildCommon.guildInfo.id, listType);
		}

		public void UpdateView()
		{
			switch(menuMode)
			{
				// The leave label and the button permissions are recomputed each time the menu is
				// shown, so role or membership changes appear here.
				case MenuMode.AdministerMenu:

					administerMenu.SetActive(true);
					guildMember.SetActive(false);
					guildInfomationEdit.SetActive(false);
					guildPermissionTypeSelect.SetActive(false);

					// The last remaining member gets the destroy wording, matching the destroy
					// popups in OnLeaveButton and ShowLeaveConfirmPopup.
					if(guildCommon.guildInfo.IsLastMember())
					{
						leaveButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_DESTROY_BUTTON_TEXT");
					}
					else
					{
						leaveButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_LEAVE_BUTTON_TEXT");
					}

					bool administratorFlag = guildCommon.guildState.IsAdministrator();
					bool masterFlag = guildCommon.guildState.IsMaster();

					foreach (var button in administratorButtons)
					{
						button.interactable = administratorFlag;
					}

					foreach (var button in masterButtons)
					{
						button.interactable = masterFlag;
					}

					// ギルドGvG戦開催中はGreyOutする対応
					bool isGuildFeature = App.Data.Quest.IsGuildFeature();
					// ColorBlock is a struct, so it is copied, edited and then assigned back. When
					// the feature is on, all three states are gray. Otherwise normal and
					// highlighted are white, and pressed is 200/255, about 0.78 per channel.
					ColorBlock colors = leaveButton.colors;
					colors.normalColor = isGuildFeature ? Color.gray : Color.white;
					colors.highlightedColor = isGuildFeature ? Color.gray : Color.white;
					colors.pressedColor = isGuildFeature ? Color.gray : new Color(200f / 255f, 200f / 255f, 200f / 255f);
					leaveButton.colors = colors;
					break;

				case MenuMode.InformationEdit:

					administerMenu.SetActive(false);
					guildMember.SetActive(false);
					guildInfomationEdit.SetActive(true);
					guildPermissionTypeSelect.SetActive(false);

					// The name is shown read-only, and GuildEditRequest does not send a name.
					guildNameInput.SetInputEnable(false);
					guildNameInput.SetText(guildCommon.guildInfo.name);

					// Values are reloaded from guildInfo every time the panel opens, so unsaved
					// edits from an earlier visit are discarded.
					guildActivityStyleSelect.SetActivityStyleId(guildCommon.guildInfo.condition_style_id);
					guildRequestLevelInput.SetNum(guildCommon.guildInfo.condition_level);
					guildCommentInput.SetText(guildCommon.guildInfo.comment);
                    guildRiderSeriesSelect.SetSeriesIcon(guildCommon.guildInfo.series_icon_id);
					break;

				case MenuMode.MemberList:

					administerMenu.SetActive(false);
					guildMember.SetActive(true);
					guildInfomationEdit.SetActive(false);
					guildPermissionTypeSelect.SetActive(false);
					break;

				case MenuMode.PermissionTypeSelect:
					
					administerMenu.SetActive(false);
					guildMember.SetActive(false);
					guildInfomationEdit.SetActive(false);
					guildPermissionTypeSelect.SetActive(true);

					// The permission selector gets the current guildCommon each time the panel is
					// shown.
					guildPermissionTypeSelectScript.Init(guildCommon);
					break;
			}
		}

        /// <summary>
        /// The panel-switching handlers below return early while a request chain is active, so the
        /// view cannot change under an open popup.
        /// </summary>
        public void OnInformationEditButton()
        {
            if (isRequest)
            {
                return;
            }

            SetMenu(MenuMode.InformationEdit, GuildMemberListController.ListType.None);
        }

        public void OnAuthorityButton()
        {
            if (isRequest)
            {
                return;
            }

            SetMenu(MenuMode.MemberList, GuildMemberListController.ListType.Authority);
        }

		public void OnExpulsionRejectButton()
        {
            if (isRequest)
            {
                return;
            }

			SetMenu(MenuMode.MemberList, GuildMemberListController.ListType.ExpulsionReject);
        }

        public void OnJoinConfirmButton()
        {
            if (isRequest)
            {
                return;
            }
            
            SetMenu(MenuMode.MemberList, GuildMemberListController.ListType.JoinConfirm);
        }

        /// <summary>
        /// Does not set isRequest. The search flow it triggers is not tracked by the busy flag.
        /// </summary>
        public void OnUserScoutButton()
        {
            if (isRequest)
            {
                return;
            }

            if (null != userSearchAction)
            {
                userSearchAction();
            }
        }

        public void OnGuildRivalPopConfigButton()
        {
            if (isRequest)
            {
                return;
            }

            SetMenu(MenuMode.PermissionTypeSelect, GuildMemberListController.ListType.None);
        }

        /// <summary>
        /// Leaves or destroys the guild after confirmation. While IsGuildFeature() is true, it only
        /// shows a blocking message.
        /// </summary>
        public void OnLeaveButton()
        {
            if (isRequest)
            {
                return;
            }

            // Set before any popup opens. It is cleared by the popup callbacks below or at the end
            // of GuildLeaveRequest.
            isRequest = true;

            if (commonPopup == null)
            {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }

            string popupNote = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_LEAVE_CONFIRM_POPUP_TEXT");
            string popupTitle = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_LEAVE_CONFIRM_POPUP_TITLE");

			// For the last member, both the confirm text and the confirm title switch to the
			// destroy keys.
			if (guildCommon.guildInfo.IsLastMember())
			{
				popupNote = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_DESTROY_CONFIRM_POPUP_TEXT");
				popupTitle = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_DESTROY_CONFIRM_POPUP_TITLE");
			}

			// ギルドGvG戦開催中はギルドから脱退出来ない
			if( App.Data.Quest.IsGuildFeature() )
			{
				// ギルド退会不可ポップアップ表示
				Hashtable popup_dat = ConfirmPopup.GetPreset( ConfirmPopup.PresetKey.SimpleMessage );
				// The OK-only message keeps the leave or destroy confirm title chosen above. Its
				// callback only clears the busy flag.
				popup_dat.Add( ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK );
				popup_dat.Add( ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText( "GUILD_GVG_LEAVE_EXPEL_ERROR_POPUP_TITLE" ) );
				Singleton<SceneManager>.Instance.AddPopup( commonPopup, popupTitle
					, delegate(PopupBase p ){
						isRequest = false;
					}
					, popup_dat
				);
			}
			else
			{
				// ギルド退会確認ポップアプ表示
				Hashtable popup_dat = ConfirmPopup.GetPreset( ConfirmPopup.PresetKey.SimpleConfirm );
				popup_dat.Add( ConfirmPopup.keys.Note, popupNote );
				Singleton<SceneManager>.Instance.AddPopup( commonPopup, popupTitle
					, delegate(PopupBase p ){
						// Yes starts the request and isRequest stays true. No clears it.
						if (commonPopup.IsYes()) {
							StartCoroutine( GuildLeaveRequest() );
						} else {
							isRequest = false;
						}
					}
					, popup_dat
				);
			}
        }

        /// <summary>
        /// On an error flagged IsErrorReturn, the guild is treated as left locally through
        /// LeaveGuild. A null response or any other error only clears the busy flag.
        /// </summary>
        private IEnumerator GuildLeaveRequest()
        {
            yield return StartCoroutine( guildService.RequestGuildLeave() );

            App.Service.CommonResponse response = guildService.GuildCommonResponse;

            if (null == response
                || response.IsError)
            {
                if (null != response
                    && response.IsErrorReturn)
                {
                    guildCommon.LeaveGuild();
                }
                isRequest = false;
                yield break;
            }

            // On success the completion popup runs LeaveGuild and clears the flag when the user
            // closes it.
            ShowLeaveConfirmPopup();
            yield break;
        }

		/// <summary>
		/// Shows the leave or destroy completion message. LeaveGuild runs only when this popup is
		/// closed, so the screen stays until then.
		/// </summary>
		private void ShowLeaveConfirmPopup()
        {
            Hashtable popup_dat = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);

            popup_dat.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);

            string popupNote = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_LEAVE_POPUP_TEXT");
            string popupTitle = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_LEAVE_POPUP_TITLE");

			// IsLastMember() is checked again here, against the guildInfo that has not yet been
			// changed by LeaveGuild.
			if (guildCommon.guildInfo.IsLastMember())
			{
				popupNote = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_DESTROY_POPUP_TEXT");
				popupTitle = Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_DESTROY_POPUP_TITLE");
			}

            popup_dat.Add(ConfirmPopup.keys.Note, popupNote);

            Singleton<SceneManager>.Instance.AddPopup(commonPopup, popupTitle
                , delegate (PopupBase p)
                {
                    guildCommon.LeaveGuild();
                    isRequest = false;
                }
                , popup_dat
            );
        }

		/// <summary>
		/// Row-click callback. It starts a profile fetch for the member stored in the row's data
		/// object.
		/// </summary>
		public void OnClickNode(int index, object obj, ScrollListNode node)
		{
			if (isRequest)
			{
				return;
			}

			isRequest = true;

			App.Model.GuildMemberInfo guildMemberInfo = obj as App.Model.GuildMemberInfo;
			StartCoroutine(GuildMemberProfileRequest(guildMemberInfo));
		}

		private IEnumerator GuildMemberProfileRequest(App.Model.GuildMemberInfo guildMemberInfo)
		{
			// UserService stores the result in ResponseProfile, which is read right after this
			// yield.
			yield return StartCoroutine(userService.RequestProfile(guildMemberInfo.uid));

			App.Service.ResponseProfile response = userService.ResponseProfile;

			if (null == response
				|| response.IsError)
			{
				// IsErrorReturn reloads the member list. Other errors only clear the flag.
				if (null != response
					&& response.IsErrorReturn)
				{
					UpdateList();
				}
				isRequest = false;
				yield break;
			}

			if (userProfilePopup == null)
			{
				userProfilePopup = ModuleFactory.CreateModule<UserProfilePopup>();
			}

			// The profile goes to the popup under UserProfilePopup.Keys.Profile. There is no close
			// callback, so the busy flag is cleared as soon as the popup is added, not when it
			// closes.
			Hashtable datas = new Hashtable();
			datas.Add(UserProfilePopup.Keys.Profile, response.profile);
			Singleton<SceneManager>.Instance.AddPopup(userProfilePopup, datas, null);

			isRequest = false;
		}

        /// <summary>
        /// Goes back to the administer menu. Leaving the join list first copies its totalMemberNum
        /// into member_count, so approved joins count without a refetch.
        /// </summary>
        public void OnCancelButton()
        {
            if (isRequest)
            {
                return;
            }
			if(scrollListController.IsJoinMenberList()){
				guildCommon.guildInfo.member_count = scrollListController.totalMemberNum;
			}
            SetMenu(MenuMode.AdministerMenu, GuildMemberListController.ListType.None);
        }

        /// <summary>
        /// Confirms saving the edited guild information. Yes runs GuildEditRequest, and no clears
        /// the busy flag.
        /// </summary>
        public void OnEditConfirmButton()
        {
            if (isRequest)
            {
                return;
            }

            isRequest = true;

            // Created here if needed, so the error and submit popups that follow can reuse it.
            if (commonPopup == null)
            {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }

            Hashtable popup_dat = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleConfirm);

            popup_dat.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_EDIT_CONFIRM_POPUP_TEXT"));
     
            Singleton<SceneManager>.Instance.AddPopup(commonPopup, Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_EDIT_CONFIRM_POPUP_TITLE")
                , delegate (PopupBase p)
                {
                    if (commonPopup.IsYes())
                    {
                        StartCoroutine(GuildEditRequest());             
                    }
                    else
                    {
                        isRequest = false;
                    }
                }
                , popup_dat
            );
        }

        /// <summary>
        /// Reads every control first. It then checks, in this order, that the comment is not empty,
        /// not over the length limit (60 from Initialize) and contains valid characters, and that
        /// the series is valid. The first failure shows its error and stops without sending.
        /// </summary>
        private IEnumerator GuildEditRequest()
        {
			int guildActivityStyleId = guildActivityStyleSelect.GetActivityStyleId();
			int guildRequestLevel = guildRequestLevelInput.GetNum();
			string guildComment = guildCommentInput.GetText();
			int guildRiderSeriesId = guildRiderSeriesSelect.GetSeriesId();

			bool guildRiderSeriesValid = guildRiderSeriesSelect.IsSeriesValid();

			if (guildCommentInput.IsEmpty())
            {
                ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_TEXT_COMMENT");
                // ShowErrorPopup has no close callback, so the flag is cleared here while the
                // error popup is still open.
                isRequest = false;
                yield break;
            }

			if (guildCommentInput.IsExceedLen())
			{
				ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_COMMENT_OVER");
				isRequest = false;
				yield break;
			}

			if (!guildCommentInput.IsValidateString())
			{
				ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_COMMENT_INVALID");
				isRequest = false;
				yield break;
			}

			if (!guildRiderSeriesValid)
			{
				ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_TEXT_SERIES");
				isRequest = false;
				yield break;
			}
            
            // Sends style, level, comment and series id. The name is not part of the request.
            yield return StartCoroutine( guildService.RequestGuildEdit(guildActivityStyleId, guildRequestLevel, guildComment, guildRiderSeriesId) );

			App.Service.CommonResponse response = guildService.GuildCommonResponse;

			if (null == response
				|| response.IsError)
			{
				// IsErrorReturn triggers a full guild refresh. Other errors only clear the flag.
				if (null != response
					&& response.IsErrorReturn)
				{
					guildCommon.UpdateGuild();
				}
				isRequest = false;
				yield break;
			}

			// guildInfo is updated locally from the sent values, so the next InformationEdit visit
			// shows them without a refetch. The icon comes from GetSeriesIconId, which is separate
			// from the series id that was sent.
			guildCommon.guildInfo.condition_style_id = guildActivityStyleId;
			guildCommon.guildInfo.condition_level = guildRequestLevel;
			guildCommon.guildInfo.comment = guildComment;
			guildCommon.guildInfo.series_icon_id = guildRiderSeriesSelect.GetSeriesIconId();

			ShowEditSubmitPopup();
			yield break;
        }

		/// <summary>
		/// When closed, clears the busy flag and returns to the administer menu, which reloads the
		/// view.
		/// </summary>
		private void ShowEditSubmitPopup()
        {
            Hashtable popup_dat = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            popup_dat.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
            popup_dat.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_EDIT_SUBMIT_POPUP_TEXT"));
            Singleton<SceneManager>.Instance.AddPopup(commonPopup, Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_EDIT_SUBMIT_POPUP_TITLE")
                , delegate (PopupBase p)
                {
                    isRequest = false;
                    SetMenu(MenuMode.AdministerMenu, GuildMemberListController.ListType.None);
                }
                , popup_dat
            );
        }

		/// <summary>
		/// OK-only message that shares one error title and takes its note from textKey. The caller
		/// handles the busy flag.
		/// </summary>
		private void ShowErrorPopup(string textKey)
        {
            Hashtable popup_dat = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            popup_dat.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
            popup_dat.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText(textKey));
            Singleton<SceneManager>.Instance.AddPopup(commonPopup, Singleton<LocaleTextManager>.Instance.GetText("GUILD_INFORMATION_EDIT_ERROR_POPUP_TITLE")
                , null
                , popup_dat
            );
        }

		/// <summary>
		/// Each Execution* handler pairs its confirm title and text with its *Action coroutine.
		/// ShowGuildMemberConfirmPopup then guards, asks and runs that coroutine.
		/// </summary>
		private void ExecutionJoin(App.Model.GuildMemberInfo info)
		{
			ShowGuildMemberConfirmPopup(
				ExecutionJoinAction,
				info,
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_JOIN_CONFIRM_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_JOIN_CONFIRM_POPUP_TEXT")
			);
		}

		/// <summary>
		/// Approves the join. JoinSuccess is passed as the success action, so it runs when the
		/// result popup closes, before the list reloads.
		/// </summary>
		private IEnumerator ExecutionJoinAction(App.Model.GuildMemberInfo info)
		{
			yield return StartCoroutine(guildService.RequestGuildConfirm(info.uid));

			GuildCommonResponseProcess(
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_JOIN_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_JOIN_POPUP_TEXT"),
				guildCommon.JoinSuccess
			);
			yield break;
		}

		private void ExecutionReject(App.Model.GuildMemberInfo info)
		{
			ShowGuildMemberConfirmPopup(
				ExecutionRejectAction,
				info,
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_REJECT_CONFIRM_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_REJECT_CONFIRM_POPUP_TEXT")
			);
		}

		private IEnumerator ExecutionRejectAction(App.Model.GuildMemberInfo info)
		{
			yield return StartCoroutine(guildService.RequestGuildReject(info.uid));

			GuildCommonResponseProcess(
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_REJECT_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_REJECT_POPUP_TEXT"),
				null
			);
			yield break;
		}

		/// <summary>
		/// While IsGuildFeature() is true, only an OK message is shown, using the expel confirm
		/// title. No busy flag is set and there is no close callback.
		/// </summary>
		private void ExecutionExpulsionReject(App.Model.GuildMemberInfo info)
		{
			string popupTitle = Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_EXPUL_CONFIRM_POPUP_TITLE");
			string noteText = Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_EXPUL_CONFIRM_POPUP_TEXT");

			// ギルドGvG戦開催中は確認ポップアップの前に不可ポップアップ
			bool isGuildFeature = App.Data.Quest.IsGuildFeature();
			if( isGuildFeature )
			{
				// Created here because this path skips ShowGuildMemberConfirmPopup, which
				// otherwise creates it.
				if (commonPopup == null)
				{
					commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
				}

				Hashtable popup_dat = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
				popup_dat.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
				popup_dat.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("GUILD_GVG_LEAVE_EXPEL_ERROR_POPUP_TITLE"));
				
				Singleton<SceneManager>.Instance.AddPopup(commonPopup, popupTitle
					, null
					, popup_dat
				);
			}
			else
			{
				ShowGuildMemberConfirmPopup(
					ExecutionExpulsionRejectAction,
					info,
					popupTitle,
					noteText
				);
			}
		}

		private IEnumerator ExecutionExpulsionRejectAction(App.Model.GuildMemberInfo info)
		{
			// Requests expulsion of the member, then shows the expel result through the shared
			// response handler.
			yield return StartCoroutine(guildService.RequestGuildExpel(info.uid));

			GuildCommonResponseProcess(
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_EXPUL_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_EXPUL_POPUP_TEXT"),
				null
			);
			yield break;
		}

		private void ExecutionAppointment(App.Model.GuildMemberInfo info)
		{
			ShowGuildMemberConfirmPopup(
				ExecutionAppointmentAction,
				info,
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_APPOINTMENT_CONFIRM_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_APPOINTMENT_CONFIRM_POPUP_TEXT")
			);
		}

		private IEnumerator ExecutionAppointmentAction(App.Model.GuildMemberInfo info)
		{
			// Sets the member's permission to "submaster". The dismiss action below uses "normal".
			yield return StartCoroutine(guildService.RequestGuildPermission( info.uid, "submaster" ));

			GuildCommonResponseProcess(
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_APPOINTMENT_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_APPOINTMENT_POPUP_TEXT"),
				null
			);
			yield break;
		}

		private void ExecutionDismiss(App.Model.GuildMemberInfo info)
		{
			ShowGuildMemberConfirmPopup(
				ExecutionDismissAction,
				info,
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_DISMISS_CONFIRM_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_DISMISS_CONFIRM_POPUP_TEXT")
			);
		}

		private IEnumerator ExecutionDismissAction(App.Model.GuildMemberInfo info)
		{
			// Resets the member's permission to "normal".
			yield return StartCoroutine(guildService.RequestGuildPermission( info.uid, "normal" ));

			GuildCommonResponseProcess(
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_DISMISS_POPUP_TITLE"),
				Singleton<LocaleTextManager>.Instance.GetText("GUILD_ADMINISTER_MENU_MEMBER_DISMISS_POPUP_TEXT"),
				null
			);
			yield break;
		}

		/// <summary>
		/// Confirms a member action. Returns at once if another request is active. Otherwise it
		/// sets the flag and reuses commonPopup. Yes starts action(info), whose
		/// GuildCommonResponseProcess clears the flag. No clears it here.
		/// </summary>
		private void ShowGuildMemberConfirmPopup(GuildMemberCommonAction action, App.Model.GuildMemberInfo info, string title, string text)
		{
			if (isRequest)
			{
				return;
			}

			isRequest = true;

			if (commonPopup == null)
			{
				commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			}

			Hashtable attachData = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleConfirm);
			attachData.Add(ConfirmPopup.keys.Note, text);

			Singleton<SceneManager>.Instance.AddPopup(
				commonPopup,
				title,
				delegate(PopupBase p) {
					if (commonPopup.IsYes())
					{
						StartCoroutine(action(info));
					}
					else
					{
						isRequest = false;
					}
				},
				attachData
			);
		}

		/// <summary>
		/// Reads GuildCommonResponse, so it must run right after the guildService request yields. A
		/// null response or an error clears the flag, and IsErrorReturn also reloads the list.
		/// Success shows the result popup.
		/// </summary>
		private void GuildCommonResponseProcess(string successTitle, string successText, System.Action successAction = null)
		{
			App.Service.CommonResponse response = guildService.GuildCommonResponse;
			
			if (null == response
				|| response.IsError)
			{
				if (null != response
					&& response.IsErrorReturn)
				{
					UpdateList();
				}
				isRequest = false;
				return;
			}

			ShowGuildMemberSuccessPopup(successTitle, successText, successAction);
		}

		/// <summary>
		/// When the OK popup closes, it runs the optional action first, then reloads the list and
		/// clears the busy flag, in that order.
		/// </summary>
		private void ShowGuildMemberSuccessPopup(string title, string text, System.Action action)
		{
			Hashtable attachData = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);

			attachData.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			attachData.Add(ConfirmPopup.keys.Note, text);

			Singleton<SceneManager>.Instance.AddPopup(
				commonPopup,
				title,
				delegate (PopupBase p)
				{
					if (null != action)
					{
						action();
					}

					UpdateList();
					isRequest = false;
				},
				attachData
			);
		}
	}
}
