/*
 * Builds the portal screen for one feature from a server response. OnCreate checks that the
 * feature's quest exists and has not ended, requests the portal data, merges the user's feature
 * data, preloads a win or lose sprite, fills the labels and parts, and wires the buttons. If
 * either check fails, it hides the screen and sets isApiFailed, and OnStart then returns to
 * MyPage; otherwise OnStart shows the unseen match result. Most popups are created on first use,
 * kept in fields for reuse, and destroyed together in OnFinish. When the sortie timer ends, a
 * confirm popup reloads this same scene with the same feature id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Common.Header;
using UI.Module.Feature;
using UI.Module.Guild;

public class FeaturePackage : PackageBase
{
	/// <summary>
	/// Scene parameter keys, used through their ToString() names. The feature id must be stored
	/// under "FeatureId" as a boxed int, as the reload in OnTimerEndShowReloadPopup does.
	/// </summary>
	public enum Keys
	{
		FeatureId,
	}

	[SerializeField, Header("Guild Info ->")]
	ScrollText activityScrollText = null;

	[SerializeField]
	GameObject guildBoardNoticeIcon = null;

	[SerializeField, Header("Feature Gvg Info ->")]
	UI.Parts.Feature.GvgInfo gvgInfo = null;

	[SerializeField]
	UI.Parts.Feature.SortieParts sortieParts = null;

	[SerializeField, Header("Feature Info ->")]
	Text rankText = null;

	[SerializeField]
	Text epText = null;

	[SerializeField]
	Text epTodayText = null;

	[SerializeField]
	UI.Parts.Feature.NextReward nextReward = null;

	[SerializeField, Header("Buttons ->")]
	Button guildAbilityButton = null;

	[SerializeField]
	Button gvgInfoButton = null;

	[SerializeField]
	Button infoButton = null;

	[SerializeField]
	Button sortieButton = null;

	[SerializeField]
	Button guildButton = null;

	[SerializeField]
	Button guildBoardButton = null;

	/// <summary>
	/// Holds the portal response after RequestGvgPortal finishes, so the result is read from
	/// service.GvgPortal after the yield.
	/// </summary>
	App.Service.FeatureService service = new App.Service.FeatureService();
	App.Model.UserFeature userFeature;
	List<App.Model.GuildAbility> guildAbilities;
	/// <summary>
	/// Set from the portal response. Only win or lose makes OnStart show the result popup, and the
	/// value is reset to none once the popup is shown, so it appears at most once per instance.
	/// </summary>
	App.Model.GvgMatch.MatchStatus prevMatchStatus = App.Model.GvgMatch.MatchStatus.none;
	/// <summary>
	/// Loaded only for a win or lose status. It stays null for other statuses or when the download
	/// fails.
	/// </summary>
	Sprite prevMatchSprite = null;

	// API通信不正
	bool isApiFailed = false;
	// 受けているマッチング情報の詳細
	FeatureGvgInfoPopup gvgInfoPopup;
	GuildAbilityPopup guildAbilityPopup;
	ConfirmPopup confirmPopup;
	GuildBoardPopup guildBoardPopup;
	GuildBoardTermsPopup guildBoardTermsPopup;

    /// <summary>
    /// Chooses which message the reload popup shows when the sortie timer ends.
    /// </summary>
    bool isGvGOpen;

    public FeaturePackage() { }

	public override IEnumerator OnCreate (Hashtable sceneParams)
	{
		yield return base.OnCreate (sceneParams);

		Singleton<SceneManager>.Instance.SetHeaderDefaultMenuButton ();

		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu (HeaderMenuModule.FormType.Minimum);

		// Unboxing to int throws if the key is missing, because the Hashtable returns null, or if
		// the value was stored as another type such as a string.
		int featureId = (int)sceneParams [Keys.FeatureId.ToString ()];
		App.Model.Quest quest = App.Data.Quest.GetQuestByFeatureId (featureId);
		// A missing or ended quest sends the user back to MyPage through OnStart, without calling
		// the API.
		if (quest == null || App.Util.AppTime.IsExpired (quest.EndDate))
		{
			this.gameObject.SetActive (false);
			isApiFailed = true;
			yield break;
		}

		// 受けているマッチング情報の詳細
		yield return service.RequestGvgPortal (featureId);
		var result = service.GvgPortal;
		// Only an IsErrorReturn response triggers the redirect. Any other error is just logged and
		// the method stops, so isApiFailed stays false and the screen remains with its fields
		// unfilled.
		if (result == null || result.IsError)
		{
			if (result != null && result.IsErrorReturn)
			{
				this.gameObject.SetActive (false);
				isApiFailed = true;
			}
			else
			{
				// APIエラー
				UnityEngine.Debug.LogError ("api error.");
			}
			yield break;
		}

		var guildBoard = result.guild_board;
		if (guildBoard != null)
		{
			activityScrollText.SetText (guildBoard.message);
			// Activity entries get a warm tint and other messages get white. With no board
			// message, the text is cleared and no scroll animation starts.
			activityScrollText.SetColor (guildBoard.IsActivity () ? new Color32 (228, 217, 175, 255) : Color.white);
			activityScrollText.AnimationStart ();
		}
		else
		{
			activityScrollText.SetText (string.Empty);
		}

		// The merged value returned from UserData is used from here on, not the raw response.
		this.userFeature = UserData.Feature.Merge (result.user_feature);
		this.guildAbilities = result.guild_abilities;
		this.prevMatchStatus = result.prev_match_status;

		// background & folder
		yield return LoadGvgMatchResultSprite (prevMatchStatus, (s) => { prevMatchSprite = s; });

		isGvGOpen = userFeature.HasRound() && userFeature.round.IsOpen();
		// text
		epText.text = userFeature.total_ep.ToString ();
		epTodayText.text = userFeature.today_ep.ToString ();
		// A negative rank means unranked, so -1 shows "-" while 0 shows "0".
		rankText.text = userFeature.rank >= 0 ? userFeature.rank.ToString () : "-";

		// next reward
		nextReward.gameObject.SetActive (nextReward.UpdateView (userFeature) != null);

		// gvg
		gvgInfo.UpdateView (userFeature);

		// sortie
		sortieParts.onTimerEndCallback = OnTimerEndShowReloadPopup;
		sortieParts.UpdateView (userFeature);

		// The lambdas registered here capture this userFeature for the feature id they pass on.
		this.AddButtonListeners (userFeature);

		guildBoardNoticeIcon.SetActive (UserData.HasNewGuildBoardMessage);
	}

    public override void OnStart()
    {
        base.OnStart();

		// A failed OnCreate leaves the screen inactive, so the user is sent straight back to
		// MyPage.
		if (isApiFailed)
		{
			Singleton<SceneManager>.Instance.NextScene (SceneLabel.MyPage, true, UI.TransitionEffect.EffectType.Wipe);
		}
		else
		{
			ShowGvgMatchResultPopup ();
		}
	}

	public override void OnFinish()
	{
		base.OnFinish ();
		
		// Destroys only the cached popups. The match result popup destroys itself in its own close
		// callback.
		var popups = new PopupBase[] {
			gvgInfoPopup,
			guildAbilityPopup,
			confirmPopup,
			guildBoardPopup,
			guildBoardTermsPopup
		};

		foreach (var p in popups)
		{
			if (p != null)
			{
				Destroy (p.gameObject);
			}
		}

		gvgInfoPopup = null;
		guildAbilityPopup = null;
		confirmPopup = null;
		guildBoardPopup = null;
		guildBoardTermsPopup = null;
	}

	void AddButtonListeners (App.Model.UserFeature userFeature)
	{
		// Clearing first keeps repeated calls from stacking duplicate handlers on each button.
		this.guildAbilityButton.onClick.RemoveAllListeners ();
		this.gvgInfoButton.onClick.RemoveAllListeners ();
		this.infoButton.onClick.RemoveAllListeners ();
		this.sortieButton.onClick.RemoveAllListeners ();
		this.guildButton.onClick.RemoveAllListeners ();
		this.guildBoardButton.onClick.RemoveAllListeners ();

		this.guildAbilityButton.onClick.AddListener (ShowGuildAbilityPopup);
		this.gvgInfoButton.onClick.AddListener (ShowGvgInfoPopup);

		this.infoButton.onClick.AddListener (() => {
			// お知らせ
			var path = "webview/feature/manual";
			// For example, feature_id 5 gives "webview/feature/manual?feature_id=5".
			var parameters = string.Format ("{0}?feature_id={1}", path, userFeature.feature_id);

			Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl (parameters, null);
		});

		this.sortieButton.onClick.AddListener (() => {
			var sceneParams = new Hashtable () {
				{ QuestSelectPackage.Keys.FeatureId.ToString (), userFeature.feature_id.ToString () },
			};
			Singleton<SceneManager>.Instance.NextScene (
				SceneLabel.QuestSelect, true, UI.TransitionEffect.EffectType.Wipe, sceneParams);
		});

		this.guildButton.onClick.AddListener (() => {
			var sceneParams = new Hashtable () {
				{MyPagePackage.Keys.FriendPopup, true }
			};
			Singleton<SceneManager>.Instance.NextScene (
				SceneLabel.MyPage, true, UI.TransitionEffect.EffectType.Wipe, sceneParams);
		});

		this.guildBoardButton.onClick.AddListener (() => {
			OnClickGuildBoardButton ();
		});
	}

	IEnumerator LoadGvgMatchResultSprite (App.Model.GvgMatch.MatchStatus status, System.Action<Sprite> onSuccess)
	{
		// Other statuses load nothing, leaving prevMatchSprite null.
		if (status != App.Model.GvgMatch.MatchStatus.win && status != App.Model.GvgMatch.MatchStatus.lose)
		{
			yield break;
		}

		// バンドルデータ作成
		var service = new Resource.ImageDownloadService ();
		var bundleData = service.CreateFeatureBundleData (this.userFeature.feature_id);

		// The enum name forms the asset name, so win gives "Portal/win".
		var spriteName = string.Format ("Portal/{0}", status);

		// 背景画像
		yield return service.GetImage<Sprite> (bundleData, spriteName, onSuccess, (err) => {
			UnityEngine.Debug.LogErrorFormat (
				"Image LoadError\nerror:{0}. sprite name:{1}",
				err, spriteName);
		}, true);
	}

	void ShowGvgMatchResultPopup ()
	{
		// マッチの結果が未確認ならポップアップを表示
		if (prevMatchStatus != App.Model.GvgMatch.MatchStatus.win && prevMatchStatus != App.Model.GvgMatch.MatchStatus.lose)
		{
			return;
		}

		if (prevMatchSprite == null)
		{
			UnityEngine.Debug.LogErrorFormat ("{0} sprite is null.", prevMatchStatus);
			return;
		}

		var popup = ModuleFactory.CreateModule<FeatureGvgMatchResultPopup> ();

		var popupParams = new Hashtable ();
		popupParams.Add (FeatureGvgMatchResultPopup.Keys.Sprite, prevMatchSprite);
		popupParams.Add (FeatureGvgMatchResultPopup.Keys.Result, prevMatchStatus);

		// This popup is created fresh each time and destroyed in its close callback rather than
		// cached. After it is queued, prevMatchStatus is cleared so it is not shown again.
		Singleton<SceneManager>.Instance.AddPopup (popup, string.Empty, (p) => {
			Destroy (p.gameObject);
		}, popupParams);

		// 戦闘終了フレグクリア
		prevMatchStatus = App.Model.GvgMatch.MatchStatus.none;
	}

	/// <summary>
	/// ギルド情報ビューを表示します.
	/// </summary>
	void ShowGvgInfoPopup ()
	{
		// Does nothing unless the user has a match that carries details.
		if (!this.userFeature.HasMatch () || !this.userFeature.match.HasDetails ())
		{
			return;
		}

		if (this.gvgInfoPopup == null)
		{
			this.gvgInfoPopup = ModuleFactory.CreateModule<FeatureGvgInfoPopup> ();
		}

		var popupParam = new Hashtable () {
			{ "matchDetails", this.userFeature.match.details }
		};

		// The details are passed under the plain string key "matchDetails", not an enum key.
		Singleton<SceneManager>.Instance.AddPopup (gvgInfoPopup, string.Empty, null, popupParam);
	}

	/// <summary>
	/// ギルド能力を表示.
	/// </summary>
	void ShowGuildAbilityPopup ()
	{
		if (this.guildAbilityPopup == null)
		{
			this.guildAbilityPopup = ModuleFactory.CreateModule<GuildAbilityPopup> ();
		}

		// Abilities come from the portal response stored in OnCreate.
		var popupParam = new Hashtable () {
			{ GuildAbilityPopup.Keys.FeatureId, this.userFeature.feature_id },
			{ GuildAbilityPopup.Keys.Abilities, this.guildAbilities }
		};

		Singleton<SceneManager>.Instance.AddPopup (guildAbilityPopup, string.Empty, null, popupParam);
	}

	/// <summary>
	/// ギルド掲示板ボタンクリック
	/// </summary>
	void OnClickGuildBoardButton ()
	{
		// 規約同意済みならば、掲示板表示
		if (UserData.OwnUser.termbbs_accepted)
		{
			ShowGuildBoard ();
			return;
		}

		// 規約同意出来ていなければ、規約ポップアップ表示
		if (this.guildBoardTermsPopup == null)
		{
			this.guildBoardTermsPopup = ModuleFactory.CreateModule<GuildBoardTermsPopup> ();
		}

		// The board opens only if the user agreed in the terms popup. The acceptance flag is set
		// locally, so later clicks skip the terms popup for as long as that flag holds.
		Singleton<SceneManager>.Instance.AddPopup (guildBoardTermsPopup, string.Empty, (p) => {
			var popup = p as GuildBoardTermsPopup;
			if (popup.IsAgreed)
			{
				// 規約同意されたら、フラグ状態を変更し掲示板表示
				UserData.OwnUser.termbbs_accepted = true;
				ShowGuildBoard ();
			}
		}, null);
	}

	/// <summary>
	/// ギルド掲示板ポップアップ表示
	/// </summary>
	void ShowGuildBoard ()
	{
		if (this.guildBoardPopup == null)
		{
			this.guildBoardPopup = ModuleFactory.CreateModule<GuildBoardPopup> ();
		}

		Singleton<SceneManager>.Instance.AddPopup (guildBoardPopup, string.Empty, null, null);

		// Opening the board counts as reading it, so the new-message icon is hidden.
		if (guildBoardNoticeIcon.activeSelf)
		{
			guildBoardNoticeIcon.SetActive (false);
		}
	}

	/// <summary>
	/// リロードポップアップ表示
	/// </summary>
	void OnTimerEndShowReloadPopup ()
	{
		if (this.confirmPopup == null)
		{
			this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup> ();
		}

		// If a round was open when the page loaded, the timer ending means it has closed (END
		// message); otherwise it means a round has started (START message).
		string messageKey = isGvGOpen ? "FEATURE_GVG_CONFIRM_POPUP_GVG_END" : "FEATURE_GVG_CONFIRM_POPUP_GVG_START";
		var param = ConfirmPopup.GetPreset (ConfirmPopup.PresetKey.SimpleMessage);
		param [ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText (messageKey);
		// The confirm popup's close control is hidden, so the user must confirm, and confirming
		// always reloads.
		param [ConfirmPopup.keys.CloseDisp] = false;

		// Reloading passes feature_id as a boxed int, which matches the unboxing cast in OnCreate.
		Singleton<SceneManager>.Instance.AddPopup (this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText ("CONFIRM"), (p) => {
			var sceneParams = new Hashtable () {
				{FeaturePackage.Keys.FeatureId.ToString(), userFeature.feature_id}
			};
			Singleton<SceneManager>.Instance.NextScene (SceneLabel.Feature, true, UI.TransitionEffect.EffectType.Wipe, sceneParams);
		}, CanvasLabel.ForeFront, param);
	}
}
