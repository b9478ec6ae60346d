/*
 * Runs a deck-editing screen. It copies each saved deck into an editable working deck and lets the
 * player move riders by drag and drop between an owned-rider carousel and the deck slots. It can
 * also auto-fill a deck for a chosen recommendation type and save the result through a deck
 * service. Edits only touch the copies in editDecks; IsDeckChanged compares the selected copy with
 * UserData's saved deck. Any action that would leave the current deck stores a continuation in
 * onLeaving and shows a save/discard popup that runs it later. Drag handling expects OnDragBegin,
 * then an optional OnDrop, then OnDragEnd, all sharing the drag fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.Common.Popup;
using UI.Module.Rider.Deck;
using UI.Module.Rider.Common;
using UI.Module.UserRiderPopup;
using UI.Module.Common.Window;
using UI.Module.Tutorial;
using App;
using App.Model;
using App.Model.UnitUpdate;
using App.Service;
using JsonFx;
using System.Linq;

public class RiderDeckPackage : PackageBase
{
	//--- Enum ---//

	public enum Keys
	{
		/// <summary>
		/// When present in the scene parameters, its int value becomes backStageId; a positive
		/// value makes the return button go back to quest select instead of the rider scene.
		/// </summary>
		StageId,
	}

	public delegate void OnShowUserRiderPopup(UserRider rider);  

	/// <summary>
	/// Values double as server result codes, since RequestUpdateDeck casts a nonzero
	/// response.result straight to this enum. Each name, upper-cased after "DECK_ERROR_", is its
	/// locale key; for example CostOver reads "DECK_ERROR_COSTOVER".
	/// </summary>
	public enum SettingDeckError
	{
		SameRider = 2,
		CostOver = 3,
		NoRider = 4,
		NoLeader = 5,
		Patrolling = 6,
	}

	//--- Const ---//

	private const string saveFilterAndSortKey = "DeckUnitFilterAndSortKey";

	//--- Field ---//

	[SerializeField] private TweenPosition mainWindowTweenPosition;

	/// <summary>
	/// Shows the working copies in editDecks and reports deck changes, rider clicks, drags and
	/// combo info back through the callbacks set in OnCreate.
	/// </summary>
	[SerializeField] private DeckListModule deckListModule;

	[SerializeField] private RiderCarouselController riderCarouselController;

	[SerializeField] Text deckScoreText;

	[SerializeField] Text deckCostText;

	[SerializeField] Text deckNameText;

	[SerializeField] Button deckLeftButton;

	[SerializeField] Button deckRightButton;

	[SerializeField] Button displayButton;

	[SerializeField] Text displayText;

	[SerializeField] Button sortButton;

	[SerializeField] Text sortText;

	[SerializeField] Button recommandButton;

	[SerializeField] Text recommandText;

	[SerializeField] Button setDeckButton;

	private DeckService deckService = new DeckService();

	/// <summary>
	/// Created on first use and reused for every leave confirmation.
	/// </summary>
	private ConfirmPopup leavingPopup;
	/// <summary>
	/// Pending continuation run once by LeavingDeckMove after the player answers a popup. It is
	/// cleared after running, and also when a save fails, so that closing the error popup does not
	/// leave the deck.
	/// </summary>
	private System.Action onLeaving;

	private ConfirmPopup confirmPopup;

	private ConfirmPopup errorPopup;

	private UserRiderPopup userRiderPopup = null;

	private SoundManager soundManager;

	/// <summary>
	/// A value of -1 or None means "nothing". OnDragBegin fills the selected pair, OnDrop fills the
	/// destination pair, and ResetDragEnd clears all four at the end of every drag. While
	/// selectedDragTarget is not None, rider clicks are ignored.
	/// </summary>
	private int selectedDragIndex = -1;
	private DragTargetType selectedDragTarget = DragTargetType.None;
	private int destinationDragIndex = -1;
	private DragTargetType destinationDragTarget = DragTargetType.None;

	/// <summary>
	/// Every filter key starts selected. LoadFilterAndSort also appends entries from this list that
	/// are missing from older saved data.
	/// </summary>
	public static readonly List<UnitFilter.FilterKey> initialFilterSelect = new List<UnitFilter.FilterKey>()
	{
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare1, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare2, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare3, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare4, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare5, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare6, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Rare7, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.AtPower, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.AtSkill, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.AtSpeed, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Protect, true),
		new UnitFilter.FilterKey(UnitFilter.Keys.Unprotect, true),
	};

	/// <summary>
	/// Serialized to JSON for PlayerPrefs. A null filterKeys means no filtering is applied, and the
	/// sort defaults to InsDate.
	/// </summary>
	protected class FilterAndSort
	{
		public List<UnitFilter.FilterKey> filterKeys;
		public UnitSort.Keys sortKey;
		public FilterAndSort()
		{
			filterKeys = null;
			sortKey = UnitSort.Keys.InsDate;
		}
	}
	/// <summary>
	/// Static, so the filter, sort and display choices carry over to every instance of this screen
	/// created later in the same run.
	/// </summary>
	protected static FilterAndSort filterAndSort = new FilterAndSort();
	private static CardDisplayType displayStatus = CardDisplayType.Lv;

	private SortFilterPopup sortFilterPopupScript;

	private RecommendPopup recommendPopup;
	private RecommandCoefficient recommandCoefficient;


	//--- Property ---//
	private Deck editDeck { get; set; }
	private Deck editDeckCopy { get; set; }

	/// <summary>
	/// Set to true after a recommendation fill and back to false by any manual edit through
	/// CancelRecommand. It is sent with the edit request.
	/// </summary>
	private bool isAutoCreate { get; set; }

	/// <summary>
	/// Stays 0 unless the scene parameters carry a stage id.
	/// </summary>
	private int backStageId { get; set; }

	private List<UserRider> riderList = new List<UserRider>();

	/// <summary>
	/// Working copies of UserData.Deck.List in the same order. All edits happen here until a save
	/// succeeds.
	/// </summary>
	private List<Deck> editDecks = new List<Deck>();

	/// <summary>
	/// Latest combo info reported by the deck list module, handed to the rider detail popup.
	/// </summary>
	private List<CardComboUIController.CardComboInfomation> comboInfoList;

	//--- Method ---//

	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		// Reads the optional stage id before the shared setup runs, so that the header text and
		// SceneChange can see it.
		if(sceneParams.ContainsKey(Keys.StageId))
		{
			backStageId = (int)sceneParams[Keys.StageId];
		}
		
		yield return StartCoroutine(OnCreate());
	}

	public override IEnumerator OnCreate()
	{
		yield return StartCoroutine(base.OnCreate());

		// A positive stage id means the screen was opened from a quest stage, so the header button
		// is labelled as a return.
		string headerTextKey = (backStageId > 0) ? "RETURN" : "HEADER_BUTTON_RIDER";
		SceneManager.Instance.SetHeaderMenuButton(LocaleTextManager.Instance.GetText(headerTextKey), OnClickReturnButton);
		SceneManager.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);

		// The footer calls OnLeavingPackage before navigating away, and a false result blocks the
		// navigation.
		SceneManager.Instance.SetFooterCheckNextScene(OnLeavingPackage);

		soundManager = GameManager.Instance.SoundManager;

		// Weights read from the constants table. Every recommendation call passes them to
		// UserRider.Recommand.
		this.recommandCoefficient = new RecommandCoefficient()
		{
			hp = App.Data.Constant.GetIntValue("recommend_hp"),
			attack = App.Data.Constant.GetIntValue("recommend_attack"),
			attack_cool_time = App.Data.Constant.GetIntValue("recommend_attack_cool_time"),
			defense = App.Data.Constant.GetIntValue("recommend_diffense"),
			move_speed = App.Data.Constant.GetIntValue("recommend_move_speed")
		};

		// フィルター対象の保存情報を読み込み
		LoadFilterAndSort();

		// Both labels depend on the loaded static state, so they are set after LoadFilterAndSort.
		UpdateDisplayText();
		UpdateSortText();

		displayButton.onClick.AddListener(OnClickChangeDisplayStatusButton);
		sortButton.onClick.AddListener(OnClickSortButton);
		recommandButton.onClick.AddListener(OnClickRecommandButton);
		setDeckButton.onClick.AddListener(OnClickSettingDeckButton);

		// Builds one working copy per saved deck. The copy whose deck_id equals the user's
		// active_deck becomes editDeck. The setup below reads editDeck, so one deck is expected to
		// match.
		foreach(Deck deck in UserData.Deck.List)
		{
			Deck copy = deck.Copy();
			this.editDecks.Add(copy);

			if(UserData.OwnUser.active_deck == copy.deck_id)
			{
				// アクティブデッキ
				SelectEditDeck(copy);
			}
		}

		this.deckListModule.Initialize();
		this.deckListModule.onSelectRider = this.OnClickRiderButton;
		this.deckListModule.OnChangeComboDisplayType = this.OnChangeComboDisplayType;
		this.deckListModule.SetDragNodeCallback(this.OnDragBegin, this.OnDragEnd, this.OnDrop);
		this.deckListModule.SetDispType(displayStatus);
		this.deckListModule.CreateList(this.editDecks);
		// Handler for the deck list reporting a different deck as current; it is hooked up after
		// CreateList.
		this.deckListModule.OnChangeDeckList = this.OnChangeDeck;

		this.deckLeftButton.onClick.AddListener(OnClickDeckLeftButton);
		this.deckRightButton.onClick.AddListener(OnClickDeckRightButton);

		// The owned-rider list must be reloaded and then filtered and sorted before the carousel
		// is built from it.
		this.ReloadRider();
		this.SortAndFilterRiders();

		// 所持ライダーカルーセル
		this.riderCarouselController.showRiderCallback = this.OnClickRiderButton;
		this.riderCarouselController.Initialize(this.riderList,
			new List<UserRider>(this.editDeck.Riders), 
			displayStatus
		);

		this.deckListModule.UpdateComboDisplayTypeAtIndex(this.editDeck.DeckIndex);

		this.TryPlayTutorial();

	}

	/// <summary>
	/// Popups are created lazily, so only those that exist are destroyed, together with this
	/// package.
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();

		if(userRiderPopup != null)
		{
			Destroy(userRiderPopup.gameObject);
		}
		if(leavingPopup != null)
		{
			Destroy(leavingPopup.gameObject);
		}
		if(confirmPopup != null)
		{
			Destroy(confirmPopup.gameObject);
		}
		if(errorPopup != null)
		{
			Destroy(errorPopup.gameObject);
		}
		if( sortFilterPopupScript != null ) {
			Destroy(sortFilterPopupScript.gameObject);
		}
		if( recommendPopup != null ) {
			Destroy(recommendPopup.gameObject);
		}

		GameManager.Instance.IsNewChecker.Save();
	}


	//--- Event ---//

	private void OnClickReturnButton()
	{
		soundManager.PlaySE(SeId.CancelOrBack);

		// If the working deck differs from the saved one, the scene change is deferred behind the
		// save/discard popup.
		if(this.IsDeckChanged())
		{
			this.onLeaving = this.SceneChange;

			this.ShowEditLeavingConfirmPopup();
		}
		else
		{
			this.SceneChange();
		}
	}

	/// <summary>
	/// Returning true lets the footer navigate. Otherwise the popup is shown and the footer
	/// button's click is stored, so it can be replayed later; the replayed click passes through
	/// this check again.
	/// </summary>
	private bool OnLeavingPackage(Button button)
	{
		if(!this.IsDeckChanged())
		{
			return true;
		}

		ShowEditLeavingConfirmPopup();

		this.onLeaving = () =>
		{
			button.onClick.Invoke();
		};

		return false;
	}

	/// <summary>
	/// deck_id is treated as 1-based, so deck_id 3 is compared with UserData.Deck.List[2]. Slots
	/// are compared by rider id, and the first mismatch means "changed". Any inconsistency is
	/// logged and counts as unchanged.
	/// </summary>
	private bool IsDeckChanged()
	{
		if(editDeck == null)
		{
			Debug.LogError("editDeck is null.");
			return false;
		}

		int deckIndex = editDeck.deck_id -1;
		if(deckIndex >= UserData.Deck.Count)
		{
			Debug.LogErrorFormat("invalid deck index {0}.", deckIndex);
			return false;
		}

		Deck savedDeck = UserData.Deck.List[deckIndex];
		if(editDeck.RidersLen != savedDeck.RidersLen)
		{
			Debug.LogErrorFormat("not same length {0} != {1}.", editDeck.RidersLen, savedDeck.RidersLen);
			return false;
		}

		for(int i = 0; i < editDeck.RidersLen; ++i)
		{
			if(editDeck.rider_ids[i] != savedDeck.rider_ids[i])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The same numbers go into one of two locale formats. A total of 52 against a max of 50 uses
	/// DECK_COST_OVER, while 50 against 50 still uses DECK_COST_NORMAL.
	/// </summary>
	private void UpdateDeckCost()
	{
		int totalCost = editDeck.GetTotalCost();
		int maxCost = UserData.OwnUser.max_deck_cost;
		if(totalCost <= maxCost)
		{
			this.deckCostText.text = string.Format(LocaleTextManager.Instance.GetText("DECK_COST_NORMAL"), totalCost, maxCost);
		}
		else
		{
			this.deckCostText.text = string.Format(LocaleTextManager.Instance.GetText("DECK_COST_OVER"), totalCost, maxCost);
		}
	}

	private void UpdateDeckScore()
	{
		this.deckScoreText.text = Deck.CalcRating(this.editDeck.Riders, true).ToString();
	}

	/// <summary>
	/// Called for the initial active deck and whenever the deck list switches decks. It also
	/// refreshes the name, cost and score labels and tells the carousel the current deck id.
	/// </summary>
	private void SelectEditDeck(Deck deck)
	{
		this.editDeck = deck;
		this.editDeckCopy = this.editDeck.Copy();

		this.deckNameText.text = LocaleTextManager.Instance.GetText("TEAM") + deck.deck_id.ToString();

		this.UpdateDeckCost();
		this.UpdateDeckScore();

		this.riderCarouselController.SetNowDeckId(this.editDeck.deck_id);
	}

	/// <summary>
	/// Puts the working deck back through Deck.Restore and redraws its whole row in the list.
	/// </summary>
	private void RestoreDeck()
	{
		this.editDeck.Restore();

		this.deckListModule.UpdateAtIndex(this.editDeck.DeckIndex);
	}

	/// <summary>
	/// Yes runs SaveDeck, which later runs onLeaving from its own popup's button. No restores the
	/// working deck and runs onLeaving at once. Any other result leaves onLeaving pending.
	/// </summary>
	private void ShowEditLeavingConfirmPopup()
	{
		if(this.leavingPopup == null)
		{
			this.leavingPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		Hashtable args = new Hashtable();
		args.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.YesNo);
		args.Add(ConfirmPopup.keys.Size, new Vector2(754f, 372f));
		args.Add(ConfirmPopup.keys.Yes, LocaleTextManager.Instance.GetText("DECK_LEAVECONFIRM_SAVE"));
		args.Add(ConfirmPopup.keys.No, LocaleTextManager.Instance.GetText("DECK_LEAVECONFIRM_NOSAVE"));
		args.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("DECK_LEAVECONFIRM_CONTENT"));
		args.Add(ConfirmPopup.keys.CloseDisp, false);
		SceneManager.Instance.AddPopup(this.leavingPopup, LocaleTextManager.Instance.GetText("INFORMATION"),
															(popup)=>
															{
																// The local name shadows the confirmPopup field;
																// here it is just the popup passed to the callback.
																ConfirmPopup confirmPopup = popup as ConfirmPopup;
																if(confirmPopup == null)
																{
																	return;
																}

																switch(confirmPopup.Result)
																{
																	case ConfirmPopup.ConfirmResult.Yes:
																	{
																		SaveDeck();
																		break;
																	}
																	case ConfirmPopup.ConfirmResult.No:
																	{
																		RestoreDeck();

																		LeavingDeckMove();
																		break;
																	}
																}
															},
															args);
	}

	/// <summary>
	/// Runs the pending continuation at most once, then clears it.
	/// </summary>
	private void LeavingDeckMove()
	{
		if(this.onLeaving != null)
		{
			this.onLeaving();
			this.onLeaving = null;
		}
	}

	/// <summary>
	/// The deck list switched decks: select the new working copy, sync the carousel, and drop the
	/// recommendation label, since it belonged to the old deck.
	/// </summary>
	private void OnChangeDeck(Deck deck)
	{
		this.SelectEditDeck(deck);
		this.RefreshRiderList();
		this.CancelRecommand();

		this.deckListModule.UpdateComboDisplayTypeAtIndex(this.editDeck.DeckIndex);
	}


	//--- Event(ボタンクリック時) ---//

	private void OnClickDeckLeftButton()
	{
		if(this.IsDeckChanged())
		{
			this.onLeaving = this.deckListModule.OnClickPrev;

			ShowEditLeavingConfirmPopup();
		}
		else
		{
			this.deckListModule.OnClickPrev();
		}
	}

	private void OnClickDeckRightButton()
	{
		if(this.IsDeckChanged())
		{
			this.onLeaving = this.deckListModule.OnClickNext;

			ShowEditLeavingConfirmPopup();
		}
		else
		{
			this.deckListModule.OnClickNext();
		}
	}

	public void OnDragBegin(DragTargetType dragTargetType, int selectIndex)
	{
		UnityEngine.Debug.LogFormat("[OnDragBegin]target:{0}, drag index:{1}", dragTargetType, selectIndex);

		this.selectedDragTarget = dragTargetType;
		this.selectedDragIndex = selectIndex;
	}

	/// <summary>
	/// A drag from a deck slot that ended without any OnDrop (destination still -1) removes that
	/// rider from the deck. Releasing over the dragged slot itself, or editing a deck on patrol,
	/// does nothing. The drag state is reset in every case.
	/// </summary>
	public void OnDragEnd(bool isPointingSelfDeckSlot)
	{
		UnityEngine.Debug.LogFormat("[OnDragEnd]selectedDragTarget:{0}, destinationDragIndex:{1}", selectedDragTarget, destinationDragIndex);

		if(isPointingSelfDeckSlot || !CheckDeckEditable())
		{
			this.ResetDragEnd();
			return;
		}

		// デッキからドラッグして放した場合
		if(this.selectedDragTarget == DragTargetType.RiderDeckList
			&& this.destinationDragIndex == -1)
		{
			this.editDeck.RemoveAtIndex(this.selectedDragIndex);
			this.deckListModule.UpdateAtIndex(this.editDeck.DeckIndex, this.selectedDragIndex);

			this.UpdateDeckCost();
			this.UpdateDeckScore();

			this.RefreshRiderList();
			this.CancelRecommand();

			this.soundManager.PlaySE(SeId.CancelOrBack);
		}

		this.ResetDragEnd();
	}

	private void ResetDragEnd()
	{
		this.selectedDragIndex = -1;
		this.selectedDragTarget = DragTargetType.None;
		this.destinationDragIndex = -1;
		this.destinationDragTarget = DragTargetType.None;
	}

	/// <summary>
	/// The destination is recorded before the editable check, so a blocked drop still counts as a
	/// drop in OnDragEnd and does not remove the dragged rider.
	/// </summary>
	public void OnDrop(DragTargetType destinationType, int destinationIndex)
	{
		UnityEngine.Debug.LogFormat("[OnDrop]destinationType:{0}, destinationIndex:{1}", destinationType, destinationIndex);

		this.destinationDragIndex = destinationIndex;
		this.destinationDragTarget = destinationType;

		if(!CheckDeckEditable())
		{
			return;
		}

		// デッキ内でD&Dした場合
		if(this.selectedDragTarget == DragTargetType.RiderDeckList
			&& this.destinationDragTarget == DragTargetType.RiderDeckList)
		{
			// Swapping a slot with itself changes nothing.
			if(this.selectedDragIndex == this.destinationDragIndex)
			{
				return;
			}

			if(!editDeck.Swap(this.selectedDragIndex, this.destinationDragIndex))
			{
				return;
			}

			this.deckListModule.UpdateAtIndex(this.editDeck.DeckIndex, this.selectedDragIndex);
			this.deckListModule.UpdateAtIndex(this.editDeck.DeckIndex, this.destinationDragIndex);

			// A swap keeps the same riders, so the cost label stays as it is and only the score is
			// refreshed.
			this.UpdateDeckScore();

			this.RefreshRiderList();
			this.CancelRecommand();

			SoundManager.Instance.PlaySE("SE", "SE0012");

			return;
		}

		if(this.selectedDragTarget == DragTargetType.RiderList
			&& this.destinationDragTarget == DragTargetType.RiderDeckList)
		{
			// selectedDragIndex indexes the current filtered and sorted riderList, which is the
			// list the carousel was built from.
			UserRider selectedRider = this.riderList[this.selectedDragIndex];

			bool isChange = false;
			// When Change fails and sets isChange, the SameRider error is shown. Other failures
			// are silent.
			if(!editDeck.Change(this.destinationDragIndex, selectedRider, out isChange))
			{
				if(isChange)
				{
					this.ShowDeckErrorPopup(SettingDeckError.SameRider);
				}

				return;
			}

			this.deckListModule.UpdateAtIndex(this.editDeck.DeckIndex, this.destinationDragIndex);

			this.UpdateDeckCost();
			this.UpdateDeckScore();

			this.RefreshRiderList();
			this.CancelRecommand();

			SoundManager.Instance.PlaySE("SE", "SE0012");

		}
	}

	/// <summary>
	/// Clicks that arrive while a drag is in progress are ignored, so ending a drag does not also
	/// open the detail popup.
	/// </summary>
	public void OnClickRiderButton(UserRider rider)
	{
		if(this.selectedDragTarget != DragTargetType.None)
		{
			return;
		}

		this.ShowUserRiderPopup(rider);
	}

	/// <summary>
	/// A rider without unit data cannot fill the popup's title, so nothing is shown. The popup is
	/// created once and reused.
	/// </summary>
	private void ShowUserRiderPopup(UserRider rider)
	{
		if(rider == null || rider.unit == null)
		{
			return;
		}

		if(this.userRiderPopup == null)
		{
			this.userRiderPopup = ModuleFactory.CreateModule<UserRiderPopup>();
		}

		this.userRiderPopup.SetComboInfomationList(this.comboInfoList);

		Hashtable args = new Hashtable();
		args.Add(UserRiderPopup.Keys.Rider, rider);
		args.Add(UserRiderPopup.Keys.Unit, rider.unit);
		args.Add(UserRiderPopup.Keys.User, UserData.OwnUser);
		SceneManager.Instance.AddPopup(this.userRiderPopup, rider.unit.name, null, args);
	}

	/// <summary>
	/// When opened from a stage, it returns to quest select and passes the stage id back as a
	/// string.
	/// </summary>
	private void SceneChange()
	{
		if(backStageId > 0)
		{
			Hashtable args = new Hashtable();
			args.Add(QuestSelectPackage.Keys.StageId.ToString(), backStageId.ToString());
			SceneManager.Instance.NextScene(SceneLabel.QuestSelect, true, UI.TransitionEffect.EffectType.Wipe, args, false);
		}
		else
		{
			SceneManager.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
		}
	}

	/// <summary>
	/// Shown after a save is accepted. Its OK button runs the pending continuation through
	/// OnClickConfirmPopupButton.
	/// </summary>
	private void ShowConfirmPopup()
	{
		if(this.confirmPopup == null)
		{
			this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			this.confirmPopup.name = "ConfirmPopup";
		}

		Hashtable args = new Hashtable();
		args.Add(ConfirmPopup.keys.Size, new Vector2(754f, 372f));
		args.Add(ConfirmPopup.keys.Note, LocaleTextManager.Instance.GetText("DECK_SET_CONTENT"));
		args.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
		args.Add(ConfirmPopup.keys.CloseDisp, false);

		SceneManager.Instance.AddPopup(this.confirmPopup,
			LocaleTextManager.Instance.GetText("DECK_SET_TITLE"),
			this.OnClickConfirmPopupButton,
			args
		);
	}

	private void ShowDeckErrorPopup(SettingDeckError deckError)
	{
		List<SettingDeckError> deckErrorList = new List<SettingDeckError>();
		deckErrorList.Add(deckError);
		this.ShowDeckErrorPopup(deckErrorList);
	}

	/// <summary>
	/// Messages are joined with a blank line, so [CostOver, Patrolling] becomes the CostOver text,
	/// then "\n\n", then the Patrolling text. Closing the popup runs LeavingDeckMove.
	/// </summary>
	private void ShowDeckErrorPopup(List<SettingDeckError> deckErrorList)
	{
		if(this.errorPopup == null)
		{
			this.errorPopup = ModuleFactory.CreateModule<ConfirmPopup>();
			this.errorPopup.name = "ErrorPopup";
		}

		string note = string.Empty;
		for(int i = 0; i < deckErrorList.Count; ++i)
		{
			if(i >= 1)
			{
				note += "\n\n";
			}

			note += this.GetSettingErrorMessage(deckErrorList[i]);
		}

		Hashtable args = new Hashtable();
		args.Add(ConfirmPopup.keys.Size, new Vector2(754f, 372f));
		args.Add(ConfirmPopup.keys.OK, LocaleTextManager.Instance.GetText("OK"));
		args.Add(ConfirmPopup.keys.Note, note);
		args.Add(ConfirmPopup.keys.CloseDisp, false);

		SceneManager.Instance.AddPopup(this.errorPopup,
			LocaleTextManager.Instance.GetText("INFORMATION"), 
			this.OnClickErrorPopupButton,
			args
		);
	}

	private string GetSettingErrorMessage(SettingDeckError deckError)
	{
		return LocaleTextManager.Instance.GetText("DECK_ERROR_" + deckError.ToString().ToUpper());
	}

	/// <summary>
	/// Validation errors show the error popup and drop the pending leave. Otherwise the edit
	/// request starts in the background only if the deck changed. The confirm popup is shown at
	/// once, without waiting for the request.
	/// </summary>
	private void SaveDeck()
	{
		List<SettingDeckError> deckErrorList = this.CheckSaveDeck();
		if(deckErrorList.Count > 0)
		{
			this.ShowDeckErrorPopup(deckErrorList);

			this.onLeaving = null;
		}
		else
		{
			if(this.IsDeckChanged())
			{
				this.StartCoroutine(this.UpdateDeckRoutine());
			}
			this.ShowConfirmPopup();
		}
	}

	/// <summary>
	/// Collects every error rather than stopping at the first. An empty deck is accepted unless
	/// every working deck is empty. A deck with any rider needs one in slot 0.
	/// </summary>
	private List<SettingDeckError> CheckSaveDeck()
	{
		List<SettingDeckError> errorList = new List<SettingDeckError>();

		// コストオーバー
		if(this.editDeck.GetTotalCost() > UserData.OwnUser.max_deck_cost)
		{
			errorList.Add(SettingDeckError.CostOver);
		}

		if(this.editDeck.IsInPatrol())
		{
			errorList.Add(SettingDeckError.Patrolling);
		}

		if(this.editDeck.IsEmpty())
		{
			if(this.IsAllDeckEmpty())
			{
				errorList.Add(SettingDeckError.NoRider);
			}
		}
		else
		{
			// 最大数まで埋まっていなくてもリーダーだけは必要
			if(editDeck.Riders[0] == null)
			{
				errorList.Add(SettingDeckError.NoLeader);
			}
		}

		return errorList;
	}

	/// <summary>
	/// Refreshes the carousel only after the request coroutine has finished.
	/// </summary>
	private IEnumerator UpdateDeckRoutine()
	{
		yield return StartCoroutine(this.RequestUpdateDeck());

		this.RefreshRiderList();
	}

	// デッキ編集APIの呼び出し
	private IEnumerator RequestUpdateDeck()
	{
		Deck requestDeck = editDeck;
		List<int> paramList = new List<int>();
		foreach(int id in editDeck.rider_ids)
		{
			paramList.Add(id);
		}

		yield return StartCoroutine(deckService.RequestEdit(editDeck.deck_id, editDeck.rider_ids[0], paramList, isAutoCreate));

		ResponseDeckEdit response = deckService.ResponseDeckEdit;

		if(response != null && response.result == 0)
		{
			var deck = UserData.Deck.GetByIndex(requestDeck.DeckIndex);
			if(deck == null || deck.RidersLen == 0)
			{
				yield break;
			}

			deck.Edit(requestDeck.Riders);

			this.editDeckCopy = this.editDeck.Copy();

			deck.TakeConsistencyOfDeckBGM();
			
			UserData.OwnUser.active_deck = response.active_deck;
		}
		else if(response != null)
		{
			// A nonzero result is shown as a SettingDeckError; for example 3 maps to CostOver.
			// Clearing onLeaving keeps the confirm popup's OK from leaving after a failed save.
			this.ShowDeckErrorPopup((SettingDeckError)response.result);
			this.onLeaving = null;
		}
	}

	private void OnClickConfirmPopupButton(PopupBase popupBase)
	{
		this.LeavingDeckMove();
	}

	private void OnClickErrorPopupButton(PopupBase popupBase)
	{
		this.LeavingDeckMove();
	}

	/// <summary>
	/// Sends the carousel the current deck's riders as a new list, along with the deck id.
	/// </summary>
	public void RefreshRiderList()
	{
		this.riderCarouselController.ChangeDeckOrDeckMember(new List<UserRider>(this.editDeck.Riders), this.editDeck.deck_id);
	}

	/// <summary>
	/// A deck on patrol cannot be edited; the Patrolling error is shown and false is returned.
	/// </summary>
	private bool CheckDeckEditable()
	{
		if(this.editDeck.IsInPatrol())
		{
			ShowDeckErrorPopup(SettingDeckError.Patrolling);
			return false;
		}
		return true;
	}

	// 全ての保存されたデッキが空であるか
	private bool IsAllDeckEmpty()
	{
		foreach(Deck deck in editDecks)
		{
			// 編集している可能性があるので、先頭のみで判定
			if(deck.rider_ids[0] != 0)
			{
				return false;
			}
		}
		return true;
	}

	// ユーザーライダー情報の準備
	private void ReloadRider()
	{
		this.riderList.Clear();
		this.riderList.AddRange(UserData.Unit.List);
	}

	// ソートとフィルターの実施
	private void SortAndFilterRiders()
	{
		if(filterAndSort.filterKeys != null)
		{
			// 選択済みフィルタを抽出
			List<UnitFilter.Keys> filterKeys = filterAndSort.filterKeys
				.Where(filter => filter.isSelected)
				.Select<UnitFilter.FilterKey, UnitFilter.Keys>(filter => filter.key)
				.ToList();

			// フィルタ適応
			this.riderList = this.riderList.Where((rider) => {
				return UnitFilter.IsMatchUnitDeck(filterKeys, rider);
				}).ToList()
			;
		}

		// ソート(種類)
		if(UnitSort.IsSortAsc(filterAndSort.sortKey))
		{
			this.riderList = this.riderList.OrderBy<UserRider, int>(
			(unit) => {
				return UnitSort.GetSortValue(filterAndSort.sortKey, unit);
			}).ToList()
			;
		}
		else
		{
			this.riderList = this.riderList.OrderByDescending<UserRider, int>(
			(unit) => {
				return UnitSort.GetSortValue(filterAndSort.sortKey, unit);
			}).ToList()
			;
		}

		this.UpdateSortText();
	}

	/// <summary>
	/// A null filter list means no filtering; the tutorial passes null. The riders are reloaded
	/// first, because filtering and sorting start from the full list each time.
	/// </summary>
	private void OnFilterAndSort(List<UnitFilter.FilterKey> filters, UnitSort.Keys sort)
	{
		filterAndSort.filterKeys = filters;
		filterAndSort.sortKey = sort;

		// ユーザー情報を変更するような演算を伴うソートに対応するためにユーザー情報を再取得
		this.ReloadRider();
		this.SortAndFilterRiders();
		// 選択済みフィルタを保存
		SaveFilterAndSort();

		// カードボタンの表示を更新
		this.riderCarouselController.UpdateList(this.riderList);
	}

	/// <summary>
	/// Writes the current static choice as JSON under saveFilterAndSortKey, and Flush forces it to
	/// disk.
	/// </summary>
	private void SaveFilterAndSort()
	{
		string saveData = JsonWriter.Serialize(filterAndSort);
		PlayerPrefs.SetString(saveFilterAndSortKey, saveData);
		PlayerPrefs.Flush(); // ※激重処理
	}

	/// <summary>
	/// Loads the saved choice and appends any default keys it lacks, compared with the filter key
	/// comparer. For example, saved data without Unprotect gets (Unprotect, true) added. Any
	/// exception is ignored and keeps the current static value. A still-null filter list falls back
	/// to a copy of the defaults.
	/// </summary>
	private void LoadFilterAndSort()
	{
		string savedData = PlayerPrefs.GetString(saveFilterAndSortKey, string.Empty);

		try
		{
			FilterAndSort data = JsonReader.Deserialize<FilterAndSort>(savedData);
			if(data != null)
			{ 
				// 削除された項目がないかチェック
				var filterComparer = new UnitFilter.FilterKeyEqualityComparer();
				var surplus = new List<UnitFilter.FilterKey>(initialFilterSelect);
				surplus.RemoveAll(filter => data.filterKeys.Contains(filter, filterComparer)); // 保存データとイニシャルの比較が必要
				// 保存データに無い項目を追加
				if(surplus.Count > 0)
				{
					data.filterKeys.AddRange(surplus);
				}

				filterAndSort = data;
			}
		}
		catch
		{
			//ignore
		}

		// 初期化できていなければイニシャルを設定
		if(filterAndSort.filterKeys == null)
		{
			filterAndSort.filterKeys = new List<UnitFilter.FilterKey>(initialFilterSelect);
		}
	}

	/// <summary>
	/// Rebuilds the deck from scratch for the chosen type. First, a greedy fill keeps the ranking
	/// within the cost cap. If that leaves slots empty while there are enough candidates, it tries
	/// to fill every slot with cheaper riders, then re-ranks the result. It falls back to the
	/// greedy fill if the cap is exceeded.
	/// </summary>
	private void OnRecommandRiderList(UserRider.RecommandType recommandType)
	{
		if( this.editDeck.IsInPatrol()) {
			ShowDeckErrorPopup(SettingDeckError.Patrolling);
			return;
		}

		this.recommandText.text = LocaleTextManager.Instance.GetText("DECK_AUTO_" + recommandType.ToString().ToUpper());

		// レコメンドは一度初期化してからスタート
		this.editDeck.Reset();

		// レコメンド済み一覧
		IOrderedEnumerable<UserRider> recomended = UserRider.Recommand(UserData.Unit.List, recommandType, recommandCoefficient);
		// コスト超えのないリストの作成（最上位が8枚を超えても構わない）
		DeckCandorRecommandRiderList(recomended);

		// デッキが８枚埋まっていない場合
		if(this.editDeck.Riders.Count(rider => (rider != null)) < this.editDeck.RidersLen
			&& recomended.Count() >= this.editDeck.RidersLen)
		{
			// コスト昇順にグループ化
			IOrderedEnumerable<IGrouping<int, UserRider>> sortedRecommandList = recomended.GroupBy(rider => rider.unit.deck_cost)
				.OrderBy((rider) =>
				{
					return rider.Key;
				})
			;

			// 最後尾の枠から入れ替える
			int borderIndex = this.editDeck.RidersLen -1;

			// The last slot gets the first rider Change accepts from the cheapest group that has
			// one. borderIndex moves down only when this succeeds.
			foreach(var eachCostRider in sortedRecommandList)
			{
				if(DeckChangeRecommandRiderList(borderIndex, eachCostRider.Cast<UserRider>()))
				{
					borderIndex--;

					break;
				}
			}

			// Once every slot is filled, it walks backward from borderIndex. Each slot is cleared
			// and takes the best-ranked rider that fits the remaining budget; the walk stops at
			// the first success. Otherwise the slot takes the cheapest acceptable rider and the
			// walk continues to the next lower slot.
			if(this.editDeck.Riders.Count(rider => (rider != null)) >= this.editDeck.RidersLen)
			{
				// ひとつ枠を空けてコスト降順に入れていき
				int remainCost = 0;//今のレコメンド内容を確定したときのコスト価格
				for(int sequentialSetIndex = borderIndex; sequentialSetIndex >= 0; sequentialSetIndex--)
				{
					this.editDeck.RemoveAtIndex(sequentialSetIndex);

					remainCost = UserData.OwnUser.max_deck_cost - this.editDeck.GetTotalCost();

					// コストの超えない範囲でコスト降順のライダーから入る物を入れていく
					if(DeckChangeRecommandRiderList(sequentialSetIndex, recomended.Where(rider => (rider.unit.deck_cost <= remainCost))))
					{
						break;
					}

					foreach(var eachCostRider in sortedRecommandList)
					{
						if(DeckChangeRecommandRiderList(sequentialSetIndex, eachCostRider.Cast<UserRider>()))
						{
							break;
						}
					} // 指定したコストにはまる物がない場合は、次の優先枠に置換依頼
				}

				// 納まってなかったらレコメンド確定解除をしてコスト超えのないリストを使用する
				if(this.editDeck.GetTotalCost() > UserData.OwnUser.max_deck_cost)
				{
					this.editDeck.Reset();
					DeckCandorRecommandRiderList(recomended);
				}
				else
				{
					// レコメンド結果を再度レコメンドかける
					var reorganization = this.editDeck.Riders.ToList();
					// The filled riders are ranked again, so the slot order follows the
					// recommendation order.
					this.editDeck.Edit(UserRider.Recommand(reorganization, recommandType, recommandCoefficient).ToArray());
				}
			}
		}

		this.deckListModule.UpdateAtIndex(editDeck.DeckIndex);

		this.RefreshRiderList();

		this.UpdateDeckCost();
		this.UpdateDeckScore();
		// Set after all manual-edit paths, so a save right after this fill reports it as
		// auto-created.
		this.isAutoCreate = true;
	}

	/// <summary>
	/// オートレコメンドの決定メソッド
	/// </summary>
	/// <param name="list">候補のリスト</param>
	private void DeckCandorRecommandRiderList(IEnumerable<UserRider> list)
	{
		// riderIndex moves past every candidate it looks at, so a rider skipped for cost is never
		// retried for a later slot. With a max of 50 and ranked costs [20, 25, 10, 8], slot 0 gets
		// 20, slot 1 gets 25 (total 45), and 10 and 8 are skipped because each would exceed 50.
		// The remaining slots stay empty.
		int riderIndex = 0;
		int totalCost = 0;
		bool isChange;

		for(int selectIndex = 0; selectIndex < editDeck.RidersLen; selectIndex++)
		{
			for(int index = riderIndex; index < list.Count(); index++)
			{
				riderIndex = index + 1;
				UserRider rider = list.ElementAt(index);
				if((totalCost + rider.unit.deck_cost) > UserData.OwnUser.max_deck_cost)
				{
					continue;
				}
				if(!editDeck.Change(selectIndex, rider, out isChange))
				{
					continue;
				}
				totalCost += rider.unit.deck_cost;
				break;
			}
			// Stops early once the budget is used up exactly or exceeded.
			if(totalCost >= UserData.OwnUser.max_deck_cost)
			{
				break;
			}
		}
	}

	/// <summary>
	/// 指定したライダーリストの入る物だけデッキにセットする
	/// ⇒1人でも入ったら成立
	/// </summary>
	/// <param name="index">入れたいインデックス</param>
	/// <param name="list">デッキ入り候補）</param>
	/// <returns>入った場合Trueを返す</returns>
	bool DeckChangeRecommandRiderList(int index, IEnumerable<UserRider> list)
	{
		// Tries candidates in the given order and stops at the first one Change accepts.
		bool isCha;
		foreach(UserRider rider in list)
		{
			if(editDeck.Change(index, rider, out isCha))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Any manual edit invalidates the auto-fill, so the label resets and the auto-create flag is
	/// cleared.
	/// </summary>
	private void CancelRecommand()
	{
		this.recommandText.text = LocaleTextManager.Instance.GetText("NONE");
		this.isAutoCreate = false;
	}

	private void UpdateDisplayText()
	{
		// The locale key is built from the display mode; for example, Lv reads "DECK_STATUS_LV".
		this.displayText.text = LocaleTextManager.Instance.GetText("DECK_STATUS_" + displayStatus.ToString().ToUpper());
	}

	private void UpdateSortText()
	{
		this.sortText.text = LocaleTextManager.Instance.GetText("DECK_SORT_" + filterAndSort.sortKey.ToString().ToUpper());
	}

	/// <summary>
	/// Only the current deck's combo info updates the carousel and the open popup, but the latest
	/// info is cached whichever deck it came from.
	/// </summary>
	public void OnChangeComboDisplayType(int deckIndex, List<CardComboUIController.CardComboInfomation> comboInfoList)
	{
		if(editDeck.DeckIndex == deckIndex)
		{
			this.riderCarouselController.ChangeComboDisplayType(comboInfoList);

			if(this.userRiderPopup != null)
			{
				this.userRiderPopup.SetComboInfomationList(comboInfoList);
			}
		}

		this.comboInfoList = comboInfoList;
	}

	private void OnClickChangeDisplayStatusButton()
	{
		// 表示情報の変更
		displayStatus = (CardDisplayType)((int)displayStatus + 1);
		if(displayStatus == CardDisplayType.Max)
		{
			// ローテーションして一番最初へ
			displayStatus = CardDisplayType.Lv;
		}

		this.riderCarouselController.ChangeDisplayStatus(displayStatus);

		this.deckListModule.ChangeDispType(displayStatus);

		this.UpdateDisplayText();
	}

	private void OnClickSortButton()
	{
		// ポップアップの生成
		if( sortFilterPopupScript == null ) {
			// Created once; its result flows into OnFilterAndSort.
			sortFilterPopupScript = ModuleFactory.CreateModule<SortFilterPopup>();

			sortFilterPopupScript.onFilterAndSort = OnFilterAndSort;
		}

		// Preselects the current static filter and sort in the popup each time it opens.
		sortFilterPopupScript.SetDefaultChoices(filterAndSort.filterKeys, filterAndSort.sortKey);

		SceneManager.Instance.AddPopup(sortFilterPopupScript,
			LocaleTextManager.Instance.GetText("DECK_SORT"));
	}

	private void OnClickRecommandButton()
	{
		if( recommendPopup == null ) {
			recommendPopup = ModuleFactory.CreateModule<RecommendPopup>();
			// The popup reports the chosen recommendation type to OnRecommandRiderList.
			recommendPopup.SetClickRecommendButtonCallback(OnRecommandRiderList);
		}

		SceneManager.Instance.AddPopup(recommendPopup, LocaleTextManager.Instance.GetText("DECK_AUTO"));
	}

	private void OnClickSettingDeckButton()
	{
		this.SaveDeck();
	}

	/// <summary> チュートリアルの開始判断 </summary>
	protected void TryPlayTutorial()
	{
		// A user for whom IsOpen is true plays normally; anyone else gets the guided tutorial.
		if(UserData.OwnUser.IsOpen())
		{	//--- 通常プレイ ---//

			return;
		}

		//--- チュートリアル中 ---//

		this.StartCoroutine(this.PlayInitTutorial());
	}

	/// <summary> チュートリアル進行 </summary>
	protected IEnumerator PlayInitTutorial()
	{
		// Blocks input with the overlay, then clears the filter and sorts by InsDate.
		// OnFilterAndSort also writes this choice to PlayerPrefs. After the navigation ends, the
		// tutorial moves on to its next scene.
		SceneManager.Instance.SetOverlayCollider(true);
		TutorialManager.Instance.onNavigationCallback = this.OnTutorialNavigationCallback;

		this.OnFilterAndSort(null, UnitSort.Keys.InsDate);
		yield return this.StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.InitRiderDeckEdit, false));

		TutorialManager.Instance.onNavigationCallback = null;
		TutorialManager.Instance.NextScene(false);
	}

	protected IEnumerator OnTutorialNavigationCallback(string key)
	{
		// The navigation asks for these steps by key; any other key finishes immediately.
		switch(key)
		{	//--- @@@ 個別実装 @@@ ---//
			case "waitDragEnd":
			{
				yield return this.StartCoroutine(this.WaitFocusDragDeck());
				break;
			}
			case "deckEditConfirm":
			{	// 保存用ポップアップ表示
				this.SaveDeck();
				// Waits until SaveDeck's confirm popup is actually on screen.
				yield return new WaitUntil(() => (confirmPopup != null && confirmPopup.IsShow));
				break;
			}
			case "deckEditComplete":
			{	// 保存用ポップアップを完了して終了
				bool isHide = false;
				// The hide callback is set before pressing OK, so that the flag cannot be missed.
				confirmPopup.HideFinishCallBack = ()=>
				{
					isHide = true;
				};
				confirmPopup.OnClickOKButton();
				yield return new WaitUntil(() => isHide);
				break;
			}
		}
	}

	protected IEnumerator WaitFocusDragDeck()
	{
		TutorialNavigation navi = TutorialManager.Instance.GetNavi();

		// Falls back to the leader id if no carousel icon is found below.
		int toDeckUnitId = editDeck.leader_id;

		// チュートリアル中に操作不要なのでボタン類のdisable
		deckLeftButton.interactable = false;
		deckRightButton.interactable = false;
		riderCarouselController.Carousel.DisableButtons();

		// The target slot number is read from the current navigation command and compared with a
		// counter that starts at 1. With a target of 2, only the second card of the first deck
		// accepts drops, and every other card is disabled.
		int targetNum = navi.GetCurrentCommnad().GetIntValue(2, 1);

		int cnt = 1;
		bool isSetTarget = false;
		foreach(var cm in deckListModule.DeckModules.First().CardModules)
		{
			if(cnt == targetNum)
			{
				cm.SetDropOnly();
				isSetTarget = true;
			}
			else
			{
				cm.SetDisabled();
			}
			cnt++;
		}

		if(!isSetTarget)
		{	// どっかでミスった
			yield break;
		}

		// ドラッグ可能でリーダー以外を選べなくする
		var nodes = riderCarouselController.Carousel.GetCarouselNodeDictionary();
		int idx = 0;
		// In the first carousel node, the first rider icon stays draggable but not clickable, and
		// its rider becomes the one to wait for; every other icon is disabled.
		foreach(Transform t in nodes[0].transform)
		{
			RiderIconNodeModule rim = t.gameObject.GetComponent<RiderIconNodeModule>();
			if(rim == null)
			{
				continue;
			}

			if(idx == 0)
			{
				rim.SetClickDisabled();
				toDeckUnitId = rim.rider.id;
			}
			else
			{
				rim.SetDisabled();
			}
			idx++;
		}

		// 展開コマンドでターゲットが動く見組なのでcollider置き換え
		navi.AddCollider(new Vector2(1300f, 200), new Vector2(0f, 369f)); // target
		navi.AddCollider(new Vector2(1300f, 400), new Vector2(0f, -247f)); // tween target
		// 上に被さるマスクのcollider削除
		SceneManager.Instance.SetOverlayCollider(false);
		navi.SwitchColliders(false, false, false);

		// ? ユーザが同じカテゴリの兵士をデッキに詰め、ターゲットがdisableになるのでtweenが放置になる可能性がある
		if(!editDeck.IsExistSameCategory(UserData.Unit.FindById(toDeckUnitId)))
		{
			yield return new WaitUntil(() => (editDeck.IsMember(toDeckUnitId)));
		}

		// 再度フタする
		SceneManager.Instance.SetOverlayCollider(true);
		navi.SwitchColliders(true, false, false);
		navi.ClearAddedColliders();
	}
}
