/*
 * Profile screen that shows the player's id, name, comment, user and favorite icons, AP with its
 * recovery timer, currencies, level and experience, and the active deck with its rating and BGM.
 * It also sends name, comment, icon and favorite-unit changes to the server. UpdateView clones
 * UserData.OwnUser into user and fills every view from that copy. SetLocalUserData also runs
 * whenever OnChangeOwnUser fires, refreshing the copy and the AP text. isOpenPopup is the shared
 * guard: the icon, favorite, name and comment flows set it, and a popup close callback or a failed
 * request clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using UI.Module.Rider.Deck;
using App.Model;
using App.Service;
using App.Util;
using App.View.Common;

namespace UI.Module.Profile
{
	/// <summary>
	/// プロフィール画面のModule
	/// </summary>
	public class ProfileModule : ModuleBase
	{
		[SerializeField] private Text userId = null;
		[SerializeField] private UnityEngine.UI.Button changeNameButton = null;
		[SerializeField] private CustomInputField changeNameField = null;
		[SerializeField] private UnityEngine.UI.Button changeCommentButton = null;
		[SerializeField] private CustomInputField changeCommentField = null;
		[SerializeField] private UnityEngine.UI.Button changeUserIconButton = null;
		[SerializeField] private UnityEngine.UI.Button changeFavoriteButton = null;

		//アイコン
		[SerializeField] private IconContent userIcon = null;
		[SerializeField] private IconContent favoriteIcon = null;

		//ステータス
		[SerializeField] private Text actionPoint = null;
		[SerializeField] private Text friendPoint = null;
		[SerializeField] private Text medal = null;
		[SerializeField] private Text inGameCash = null;
		[SerializeField] private Text virtualCash = null;
		[SerializeField] private Text freeCash = null;
		[SerializeField] private Text payCash = null;
		[SerializeField] private Text nextNeedExp = null;
		[SerializeField] private Text apRecoverCountText = null;
		[SerializeField] private Text levelText = null;
		[SerializeField] private StringFormatTimer apRecoverTimer = null;
		[SerializeField] private Image expGaugeImage = null;

		//デッキ情報
		[SerializeField] private Text deckScore;
		[SerializeField] private DeckIconModule deckIconModule;

		//bgm
		[SerializeField] private BgmInfo bgmInfo;

		/// <summary> 1AP回復にかかる秒数 </summary>
		private int apRecoverSec = 0;

		/// <summary> ユーザー </summary>
		private User user;

		/// <summary>
		/// Shared by all requests; each coroutine reads ResponseCommon right after its own request
		/// completes.
		/// </summary>
		private App.Service.UserService userService = new App.Service.UserService();

		// ポップアップ
		private IconSelectPopup iconSelectPopup = null;
		private UnitSelectPopup unitSelectPopup = null;
		private ConfirmPopup confirmPopup = null;

		/// <summary> ポップアップ表示中フラグ </summary>
		private bool isOpenPopup = false;

		/// <summary>
		/// デストラクタ
		/// </summary>
		private void OnDestroy()
		{
			if(iconSelectPopup != null) {
				Destroy(iconSelectPopup.gameObject);
				iconSelectPopup = null;
			}
			if(unitSelectPopup != null) {
				Destroy(unitSelectPopup.gameObject);
				unitSelectPopup = null;
			}
			if(confirmPopup != null) {
				Destroy(confirmPopup.gameObject);
				confirmPopup = null;
			}
			// Undoes the subscription made in Initialize, so the event no longer calls into this
			// destroyed module.
			UserData.OnChangeOwnUser -= SetLocalUserData;
		}

		/// <summary>
		/// モジュールの初期化処理
		/// </summary>
		public override void Initialize()
		{
			// モジュールの初期化が終わっている場合はこれ以上処理しない
			if (IsInitialize) { return; }

			//初期化
			base.Initialize();

			//ボタンの初期化
			this.changeNameButton.onClick.AddListener(OnClickChangeNameButton);
			this.changeCommentButton.onClick.AddListener(OnClickChangeCommentButton);
			this.changeUserIconButton.onClick.AddListener(OnClickChangeUserIconButton);
			this.changeFavoriteButton.onClick.AddListener(OnClickChangeFavoriteButton);

			//入力欄の制限についてのイベント受信の初期化
			this.changeNameField.onValueChanged.AddListener(OnInputNameValue);
			// The onEndEdit handlers send changes; the onValueChanged handlers only clear invalid
			// input while it is typed.
			this.changeNameField.onEndEdit.AddListener(OnEndEditNameValue);
			this.changeCommentField.onValueChanged.AddListener(OnInputCommentValue);
			this.changeCommentField.onEndEdit.AddListener(OnEndEditCommentValue);

			//BGM情報初期化
			bgmInfo.Initialize();

			// ユーザーデータ変更時のコールバック登録
			UserData.OnChangeOwnUser += SetLocalUserData;
		}

		/// <summary>
		/// 表示の更新
		/// </summary>
		public void UpdateView()
		{
			// Runs first because it refreshes the user clone that every following Set call and the
			// icon updates read.
			SetLocalUserData();
			SetBasicDataText();
			SetStatusDataText();
			SetExpGage();
			SetApTimer();

			userIcon.SetIconContent(user.icon_id);
			favoriteIcon.SetIconContent(user.GetFavorite());

			//デッキの更新
			UserRider[] currentDriders = UserData.OwnUser.GetActiveDeck().Riders;
			// Deck data comes straight from UserData.OwnUser, not the clone; the rating shown is
			// Deck.CalcRating with false as its second argument.
			deckIconModule.CreateIcons(currentDriders);
			this.deckScore.text = Deck.CalcRating(currentDriders, false).ToString();
			//BGM変更
			bgmInfo.UpdateByDeckId(UserData.OwnUser.active_deck);

			//各種表示されたときにポップアップ表示中フラグがオフになるように
			isOpenPopup = false;
		}

		// ユーザーデータからプロフィール画面表示に必要なデータを取得
		private void SetLocalUserData()
		{
			// Works on a clone of OwnUser; the seconds per AP come from the constant
			// user_recovery_sec_ap, with 0 passed as the default.
			user = UserData.OwnUser.Clone() as User;
			this.apRecoverSec = App.Data.Constant.GetIntValue("user_recovery_sec_ap", 0);
			// 表示更新しないと表示が更新されないので、表示も操作
			if (actionPoint != null) {
				// The AP label is updated here as well because OnChangeOwnUser calls only this
				// method, not the rest of UpdateView.
				actionPoint.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_AP"),
					user.ApLabel,
					user.GetMaxAP());
			}
		}

		/// <summary>
		///ベーシックデータのテキスト表示 
		/// </summary>
		private void SetBasicDataText()
		{
			//ユーザーID
			this.userId.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_ID"), user.disp_uid);

			//プレイヤー名
			this.changeNameField.text = user.nickname;

			//コメント
			this.changeCommentField.text = user.comment;
		}

		/// <summary>
		///ステータスデータのテキスト表示 
		/// </summary>
		private void SetStatusDataText()
		{
			actionPoint.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("PROFILE_AP"), user.ApLabel, user.GetMaxAP());
			friendPoint.text = user.friend_point.ToString();
			medal.text = user.medal.ToString();

			//現金
			inGameCash.text = user.cash.ToString();
			virtualCash.text = user.coin.ToString();
			freeCash.text = user.free_coin.ToString();
			payCash.text = user.pay_coin.ToString();

			//レベル表示
			nextNeedExp.text = user.GetNeedExpToNextLevel().ToString();
			levelText.text = user.level.ToString();
		}

		/// <summary>
		///エクスペリエンスゲージ
		/// </summary>
		private void SetExpGage()
		{
			// The gauge is optional; fillAmount is Unity's 0 to 1 fill ratio.
			if (expGaugeImage == null) { return; }
			expGaugeImage.fillAmount = user.GetNextLevelProgress();
		}

		/// <summary>
		///アクションポイントのタイマー表示 
		/// </summary>
		private void SetApTimer()
		{
			// Stopped first so a timer started by an earlier UpdateView does not keep running; the
			// timer root is the parent object of apRecoverCountText.
			apRecoverTimer.Stop();
			GameObject apTimerRoot = apRecoverCountText.transform.parent.gameObject;
			// Shown only while AP is below max, and hidden by the callback when the countdown
			// completes.
			if (this.GetMaxRecoverySecForAp() > 0) {
				apTimerRoot.SetActive(true);
				apRecoverTimer.Initialize(user.GetMaxRecoverApSec());
				apRecoverTimer.PlayCallback(() => {
					apTimerRoot.SetActive(false);
				});
			}
			else {
				if (apTimerRoot.activeSelf) {
					apTimerRoot.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Returns 0 at max AP. Otherwise it returns (max - (ap - 1)) * apRecoverSec plus
		/// GetRecoverApSec(). For example, max 10, ap 7 and 300 s per AP give (10 - 6) * 300 = 1200
		/// plus the seconds from GetRecoverApSec. Only the sign of the result is used; the timer
		/// itself starts from GetMaxRecoverApSec.
		/// </summary>
		private int GetMaxRecoverySecForAp()
		{
			if (user.IsMaxAp()) { return 0; }
			//フルまでかかる秒数
			int overNeedSec = (this.user.GetMaxAP() - (this.user.ap - 1)) * this.apRecoverSec;
			return overNeedSec + user.GetRecoverApSec();
		}

		//ユーザーアイコン変更ボタン
		private void OnClickChangeUserIconButton()
		{
			// ポップアップ表示中に押せないように
			if (isOpenPopup) {
				return;
			}
			// Set before the popup opens and cleared only in its close callback.
			isOpenPopup = true;

			// 初回起動時
			if (this.iconSelectPopup == null) {
				this.iconSelectPopup = ModuleFactory.CreateModule<IconSelectPopup>();
				// Attached once at creation: the popup asks CreateIconList for its entries and
				// calls ConfirmIconRequest to send the choice.
				this.iconSelectPopup.createIconListCallback =CreateIconList;
				this.iconSelectPopup.confirmIconRequestCallback = ConfirmIconRequest;
			}
			Singleton<SceneManager>.Instance.AddPopup(
				iconSelectPopup,
				Singleton<LocaleTextManager>.Instance.GetText("PROFILE_SELECT_ICON_TITLE"),
				(PopupBase p) => {
					// Reads icon_id from the clone in user, not from OwnUser, so the icon shown
					// depends on SetLocalUserData having run since the change.
					userIcon.SetIconContent(this.user.icon_id);
					// ポップアップ非表示時に押せるように
					isOpenPopup = false;
				}
			);
		}

		//ユニットアイコン変更ボタン
		private void OnClickChangeFavoriteButton() 
		{
			// ポップアップ表示中に押せないように
			if (isOpenPopup) { return; }
			isOpenPopup = true;

			// 初回起動時
			if (this.unitSelectPopup == null)
			{
				this.unitSelectPopup = ModuleFactory.CreateModule<UnitSelectPopup>();
				// The popup reports the chosen unit through onChangeFavorite, which starts the
				// request.
				this.unitSelectPopup.onChangeFavorite = OnChangeFavorite;
			}
			Singleton<SceneManager>.Instance.AddPopup(
				unitSelectPopup,
				Singleton<LocaleTextManager>.Instance.GetText("PROFILE_SELECT_FAVORITE_UNIT_TITLE"),
				(PopupBase p) => {
					// ポップアップ非表示時に押せるように
					isOpenPopup = false;
				}
			);
		}

		/// <summary>
		/// お気に入りユニットの変更処理
		/// </summary>
		void OnChangeFavorite(App.Model.UserRider rider)
		{
			StartCoroutine(RequestChangeFavorite(rider));
		}

		private IEnumerator RequestChangeFavorite(UserRider rider)
		{
			// A null rider sends id 0, which also becomes favorite_id on success.
			int id = rider != null ? rider.id : 0;
			yield return userService.RequestChangeFavorite(id);
			CommonResponse result = userService.ResponseCommon;

			// A null or error response leaves all local data unchanged.
			if (result == null) {
				yield break;
			}

			if (result.IsError) {
				yield break;
			}

			// データの書き換え
			UserData.OwnUser.favorite_id = id;
			// Written to and shown from OwnUser directly with no change notification, so the clone
			// in user keeps the old favorite until SetLocalUserData runs again.
			favoriteIcon.SetIconContent(UserData.OwnUser.GetFavorite());

			// ユーザーの持ってるユニットリストの方もデータを書き換える
			if (rider != null) {
				// Only the newly chosen rider is updated locally; nothing is changed for the
				// previous favorite.
				rider.is_protected = 1;
			}
		}

		/// <summary>
		/// Opens an OK-only popup at 802 by 472 with no close button, showing the text for noteKey.
		/// The title is MYDATA_CHANGE_NAME_SUCCESS_TITLE for every caller. Its close callback
		/// clears isOpenPopup after the success and empty-input paths.
		/// </summary>
		private void ShowConfirmPopup(string noteKey)
		{
			if (this.confirmPopup == null) {
				this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			}
			Hashtable param = new Hashtable();
			param.Add(ConfirmPopup.keys.Size, new Vector2(802f, 472f));
			param.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
			param.Add(ConfirmPopup.keys.CloseDisp, false);
			param.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText(noteKey));
			param.Add(ConfirmPopup.keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
			Singleton<SceneManager>.Instance.AddPopup(
				confirmPopup,
				Singleton<LocaleTextManager>.Instance.GetText("MYDATA_CHANGE_NAME_SUCCESS_TITLE"),
				(PopupBase p) => {
					// ポップアップ非表示時に押せるように
					isOpenPopup = false;
				},
				param
			);
		}

		//ユーザー名変更ボタン
		private void OnClickChangeNameButton()
		{
			// Resets and focuses the field; the change itself is sent later from
			// OnEndEditNameValue.
			changeNameField.Initialize();
			changeNameField.ActivateInputField();
		}

		/// <summary> アイコン一覧の作成 </summary>
		private void CreateIconList(ref List<UserIcon> refList, IconSelectPopup.CheckAction<UserIcon> checkUnique)
		{
			// Adds one entry per icon in the master list, so unowned icons appear too. Owned
			// entries are the UserData objects themselves, and their flags are rewritten here on
			// every call.
			List<App.Model.Icon> iconList = App.Data.Icon.GetList();
			foreach (App.Model.Icon icon in iconList) {
				UserIcon userIcon = UserData.Icon.FindById(icon.id);

				// userが所持しているアイコン
				if (userIcon != null) {
					userIcon.IsOwn = true;
					userIcon.IsSelected = false;
					// IsNew is true when checkUnique returns false for the icon, and false when
					// there is no checker; IsSet marks the icon currently in use.
					userIcon.IsNew = checkUnique != null ? !checkUnique(userIcon) : false;
					userIcon.IsSet = (userIcon.icon_id == UserData.OwnUser.icon_id);
				}
				// userが所持していないアイコン
				else {
					// Unowned icons get a new object holding only the id and AppTime.Now, which is
					// not added to UserData.
					userIcon = new UserIcon {
						icon_id = icon.id,
						ins_date = AppTime.Now
					};
				}
				refList.Add(userIcon);
			}
		}

		/// <summary> アイコンリクエスト </summary>
		private IEnumerator ConfirmIconRequest(int newIconId)
		{
			// リクエスト
			yield return StartCoroutine(userService.RequestUseIcon(newIconId));
			CommonResponse response = userService.ResponseCommon;
			// Only a successful response updates OwnUser and sends the change notification; a
			// failure leaves icon_id as it was.
			if (response != null && !response.IsError) {
				UserData.OwnUser.icon_id = newIconId;
				UserData.NotifyChangeOwnUser();
			}
		}

		//ユーザー名制限に関する処理
		//string変更時
		private void OnInputNameValue(string newName)
		{
			// The field is cleared when the text is empty after GetGenericParsedText.
			int newLength = StringUtil.GetGenericParsedText(newName).Length;
			if (newLength <= 0) { changeNameField.text = string.Empty; }
		}
		//string入力完了時
		private void OnEndEditNameValue(string newName)
		{
			// A change is sent only when the edit ends with isSelectDone set; unchanged names, and
			// edits made while another popup or request is running, are ignored.
			bool endEditCallByReturnKey = changeNameField.isSelectDone;
			if (!endEditCallByReturnKey) { return; }
			if (string.Equals(UserData.OwnUser.nickname, newName)) { return; }
			//処理中なら処理しない
			if (isOpenPopup) { return; }
			isOpenPopup = true;
			// The parsed text, not the raw input, is sent. If it is empty, the error popup opens
			// instead, and closing it clears isOpenPopup.
			string strippedName = StringUtil.GetGenericParsedText(changeNameField.text);
			if (strippedName.Length > 0) {
				StartCoroutine(ChangeNameRequest(strippedName));
			}
			else {
				ShowConfirmPopup("MYDATA_CHANGE_NAME_ERROR_TEXT");
			}
		}
		private IEnumerator ChangeNameRequest(string newName)
		{
			yield return StartCoroutine(userService.RequestChangeNickname(newName));
			CommonResponse response = userService.ResponseCommon;
			// On success OwnUser, the change notification and the field all take the parsed name,
			// and closing the success popup clears isOpenPopup.
			if (response != null && !response.IsError) {
				UserData.OwnUser.nickname = newName;
				UserData.NotifyChangeOwnUser();
				changeNameField.text = newName;
				ShowConfirmPopup("MYDATA_CHANGE_NAME_SUCCESS_TEXT");
			}
			else {
				//ポップアップを開く処理以降に失敗したらポップアップ表示中フラグがオフにならないので、エラー時はいなくする
				isOpenPopup = false;
			}
		}

		//ユーザーコメント変更ボタン
		private void OnClickChangeCommentButton()
		{
			changeCommentField.Initialize();
			changeCommentField.ActivateInputField();
		}

		//ユーザーコメント制限に関する処理
		//string変更時
		private void OnInputCommentValue(string newComment)
		{
			// The whole comment is cleared if CheckStringValidity rejects it, not only the
			// characters it rejects.
			bool hasInvalidCharacter = !StringUtil.CheckStringValidity(newComment);
			if (hasInvalidCharacter) { changeCommentField.text = string.Empty; }
		}
		//string入力完了時
		private void OnEndEditCommentValue(string newComment)
		{
			bool endEditCallByReturnKey = changeCommentField.isSelectDone;
			if (!endEditCallByReturnKey) { return; }
			if (string.Equals(UserData.OwnUser.comment, newComment)) { return; }
			//処理中なら処理しない
			if (isOpenPopup) { return; }
			isOpenPopup = true;
			// The length check uses the parsed text, but the raw comment is what gets sent.
			int strippedComment = StringUtil.GetGenericParsedText(newComment).Length;
			if (strippedComment > 0) {
				StartCoroutine(ChangeCommentRequest(newComment));
			}
			else {
				ShowConfirmPopup("MYDATA_CHANGE_COMMENT_ERROR_TEXT");
			}
		}
		private IEnumerator ChangeCommentRequest(string newComment)
		{
			yield return StartCoroutine(userService.RequestChangeComment(newComment));
			CommonResponse response = userService.ResponseCommon;
			// On success only OwnUser.comment is set and NotifyChangeOwnUser is not called, so the
			// clone in user keeps the old comment until it is refreshed.
			if (response != null && !response.IsError) {
				UserData.OwnUser.comment = newComment;
				changeCommentField.text = newComment;
				ShowConfirmPopup("MYDATA_CHANGE_COMMENT_SUCCESS_TEXT");
			}
			else {
				//ポップアップを開く処理以降に失敗したらポップアップ表示中フラグがオフにならないので、エラー時はいなくする
				isOpenPopup = false;
			}
		}
	}
}
