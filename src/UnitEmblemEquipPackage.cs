/*
 * Drives the rider emblem equip screen through three layouts, Base, Detail and Edit, by sliding
 * four modules to per-state X positions and blocking input until every slide reports completion. A
 * single Equip instance is shared with the slot and list modules and holds temporary changes.
 * Those changes are either committed through the emblem service or reloaded to discard them, and
 * leaving with pending changes first goes through a save or discard confirmation. Popups are
 * created lazily and destroyed with the modules in OnFinish. When the tutorial manager allows it,
 * a tutorial navigation drives the same callbacks that user taps would.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Model.UnitUpdate;
using UI.Module.Emblem;
using UI.Module.Rider.Common;
using UI.Module.Rider.Emblem;

using UI.Parts.Unit.Common;

using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Common.Header;
using UI.Module.Common.Window;

/// <summary>
/// ライダーの紋章装着画面
/// </summary>
public class UnitEmblemEquipPackage : PackageBase
{
	/// <summary>
	/// 画面内部ステータス
	/// </summary>
	public enum ViewStatus
	{
		/// <summary>
		/// Flow: Base moves to Detail after a rider is chosen, and Detail moves to Edit when a slot
		/// icon is clicked. Edit returns to Detail on list confirm, and either state returns to
		/// Base through the status module's change button.
		/// </summary>
		Base,
		Detail,
		Edit,
	}
	/// <summary>
	/// 各状態時のモジュール配置位置
	/// </summary>
	protected class ModulesPos
	{
		/// <summary>
		/// Target anchored X positions for each module in one layout; SlideAnimation tweens each
		/// module to its value.
		/// </summary>
		public int unitSelectX;
		public int unitStatusX;
		public int unitEmblemX;
		public int emblemListX;

		public ModulesPos(int selectX, int statusX, int emblemX, int listX)
		{
			this.unitSelectX = selectX;
			this.unitStatusX = statusX;
			this.unitEmblemX = emblemX;
			this.emblemListX = listX;
		}
	}


	/// <summary>
	/// 素材選択のモジュール
	/// </summary>
	[SerializeField]
	protected UnitSelectModule unitSelect = null;

	/// <summary>
	/// ライダー情報のモジュール
	/// </summary>
	[SerializeField]
	protected RiderStatusMenuModule unitStatus = null;

	/// <summary>
	/// 紋章スロット情報のモジュール
	/// </summary>
	[SerializeField]
	protected UnitEmblemModule unitEmblem = null;

	/// <summary>
	/// 紋章装着リストのモジュール
	/// </summary>
	[SerializeField]
	protected UnitEmblemListModule emblemList = null;

	/// <summary>
	/// すべての紋章を外すボタン
	/// </summary>
	[SerializeField]
	private Button unequipAllButton;
	/// <summary>
	/// すべての紋章を外すボタンのTextコンポーネント
	/// </summary>
	[SerializeField]
	private Text unequipAllButtonText;

	/// <summary>
	/// 本画面のWindow位置TweenPosition
	/// </summary>
	[SerializeField]
	private TweenPosition mainWindowTweenPosition;


	/// <summary>
	/// 現在の表示状態
	/// </summary>
	protected ViewStatus status = ViewStatus.Base;

	/// <summary>
	/// 装着中データ
	/// </summary>
	protected Equip equip = new Equip();

	/// <summary>
	/// 状態ごとのモジュール位置
	/// </summary>
	protected Dictionary<ViewStatus, ModulesPos> viewPositions = new Dictionary<ViewStatus, ModulesPos>()
	{
		{ ViewStatus.Base , new ModulesPos(-265, 222, 1032, 1562) },
		{ ViewStatus.Detail , new ModulesPos(-1000, -208, 268, 1052) },
		{ ViewStatus.Edit , new ModulesPos(-1100, -1100, -262, 218) }
	};

	/// <summary>
	/// 処理中のアニメーション数
	/// </summary>
	protected int animeQueue = 0;

	/// <summary>
	/// 確認ダイアログ
	/// </summary>
	protected ConfirmPopup confirmPopup = null;

	/// <summary>
	/// 紋章すべてリリース確認ダイアログ
	/// </summary>
	protected EmblemUnequipAllConfirmPopup unequipAllConfirmPopup = null;

	/// <summary>
	/// 装着紋章置換確認ダイアログ
	/// </summary>
	protected EmblemEquipReplacePopup replacePopup = null;

	/// <summary>
	/// チュートリアルの対象になるライダー
	/// </summary>
	private UserRider tutorialCandidateRider;

	/// <summary>
	/// チュートリアルの対象になる紋章
	/// </summary>
	private EmblemEquip tutorialEmblemEquip;

	/// <summary>
	/// 生成
	/// </summary>
	public override IEnumerator OnCreate()
	{
		// The header return button and the footer navigation check are registered first, so both
		// go through the leave confirmation while edits are pending.
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("HEADER_BUTTON_RIDER"), OnClickReturnButton);

		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		Singleton<SceneManager>.Instance.SetFooterCheckNextScene(OnFooterToNextScene);

		// Modules initialize only once, but the callbacks below are reassigned every time OnCreate
		// runs.
		if (!unitSelect.IsInitialize)
		{
			unitSelect.Initialize();
			unitSelect.UpdateView();
		}
		unitSelect.OnClickIconCallback = OnClickUnitIconCallback;
		unitSelect.OnClickSelectCallback = OnClickUnitSelectCallback;

		if (!unitStatus.IsInitialize)
		{
			unitStatus.Initialize();
		}
		unitStatus.SetButtonType(RiderStatusMenuModule.ButtonType.None);
		unitStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_UNIT_EMPTY"));
		unitStatus.ChangeButtonCallback = OnClickUnitChangeCallback;
		unitStatus.UpdateProtectCallback = UpdateProtect;
		unitStatus.SetEmpty(string.Empty);

		if (!this.unitEmblem.IsInitialize)
		{
			// The slot and list modules receive the same Equip instance, so temporary edits made
			// here show up in both.
			this.unitEmblem.InitializeEquip(this.equip);
		}
		this.unitEmblem.OnClickIconCallback = this.OnClickEmblemIconCallback;
		this.unitEmblem.OnEquipConfirmedCallback = OnEquipConfirmedCallback;

		if (!this.emblemList.IsInitialize)
		{
			this.emblemList.InitializeEquip(this.equip);
		}
		this.emblemList.OnClickIconCallback = this.OnClickListIconCallback;
		this.emblemList.OnClickConfirmCallback = OnClickListConfirmCallback;

		UpdateButtonView();

		yield return StartCoroutine(base.OnCreate());

		// Started without waiting, so OnCreate finishes while the tutorial navigation may still be
		// running.
		StartCoroutine(TryPlayFuncTutorialNavigation());
	}

	/// <summary>
	/// 終了
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();
		if (this.unitSelect != null)
		{
			this.unitSelect.Destroy();
			UnityEngine.GameObject.Destroy(this.unitSelect.gameObject);
		}
		if (this.unitStatus != null)
		{
			this.unitStatus.Destroy();
			UnityEngine.GameObject.Destroy(this.unitStatus.gameObject);
		}
		if (this.unitEmblem != null)
		{
			this.unitEmblem.Destroy();
			UnityEngine.GameObject.Destroy(this.unitEmblem.gameObject);
		}
		if (this.emblemList != null)
		{
			this.emblemList.Destroy();
			UnityEngine.GameObject.Destroy(this.emblemList.gameObject);
		}
		// Popups are created only when first shown, so any never shown are still null and skipped.
		var popupList = new List<PopupBase>() { confirmPopup, unequipAllConfirmPopup, replacePopup };
		foreach (var popup in popupList)
		{
			if (popup != null)
			{
				popup.Destroy();
				UnityEngine.GameObject.Destroy(popup.gameObject);
			}
		}
	}

	#region Button

	/// <summary>
	/// ボタンの有効無効の状態を更新する
	/// </summary>
	private void UpdateButtonView()
	{
		// ライダーに何かしらの紋章が装着されているか
		this.unequipAllButton.interactable = UserData.Unit.IsExistCanUnequipEmblemUnit();
		// The text colour follows the same check as interactable, so the button looks disabled
		// exactly when it is.
		this.unequipAllButtonText.color = this.unequipAllButton.interactable ? UnityEngine.Color.white : App.Colors.Disable;
	}
	#endregion

	#region Animation

	/// <summary>
	/// 表示状態変更を行う
	/// </summary>
	private void UpdateViewStatus(ViewStatus to)
	{
		this.StartCoroutine(this.UpdateViewStatusRoutine(to));
	}

	/// <summary>
	/// 表示状態変更を行う
	/// </summary>
	private IEnumerator UpdateViewStatusRoutine(ViewStatus to)
	{
		if (this.status == to)
		{
			// Requesting the current state does nothing, and no overlay is raised.
			yield break;
		}

		// コリジョン禁止
		SceneManager.Instance.SetOverlayCollider(true);

		// ボタンセット
		if (to == ViewStatus.Detail)
		{
			// Detail shows the change button; Base and Edit show the detail button.
			this.unitStatus.SetButtonChange();
		}
		else
		{
			this.unitStatus.SetButtonDetail();
		}
		// 紋章アイコンを表示
		this.unitStatus.SwitchShowEmblemIcons(to == ViewStatus.Base);
		// 紋章情報のモード切替
		this.unitEmblem.SwitchMode(to == ViewStatus.Detail);

		// 位置調整
		if (this.viewPositions.TryGetValue(to, out ModulesPos toPos))
		{
			// Going from Base to Detail, for example, slides the select module from -265 to -1000
			// and the slot module from 1032 to 268; Edit pushes select and status to -1100.
			this.SlideAnimation(this.unitSelect.gameObject, toPos.unitSelectX);
			this.SlideAnimation(this.unitStatus.gameObject, toPos.unitStatusX);
			this.SlideAnimation(this.unitEmblem.gameObject, toPos.unitEmblemX);
			this.SlideAnimation(this.emblemList.gameObject, toPos.emblemListX);
		}

		// Each SlideAnimation added one to animeQueue and each tween completion removes one, so
		// with four slides this waits for four completions.
		yield return new WaitUntil(() =>
		{
			return !this.IsInAnimation();
		});

		// Input returns and the state is recorded only after the slides finish, so callbacks
		// during a slide still see the previous state.
		SceneManager.Instance.SetOverlayCollider(false);

		// 状態の設定
		this.status = to;
	}

	/// <summary>
	/// スライドアニメーション
	/// </summary>
	protected void SlideAnimation(GameObject target, float x)
	{
		this.animeQueue++;
		// iTween sends OnCompleteAnimation to this package's object when the 0.3 second tween
		// ends, which balances the increment above.
		iTween.MoveTo(
			target, iTween.Hash(
				"x", x,
				"time", 0.3f,
				"easetype", iTween.EaseType.easeOutQuad,
				"isAnchors", true,
				"oncomplete", "OnCompleteAnimation",
				"oncompletetarget", this.gameObject
			)
		);
	}

	/// <summary>
	/// アニメーション処理終了時のメッセージ
	/// </summary>
	protected void OnCompleteAnimation()
	{
		// Clamped at zero so an extra completion cannot make a later batch of slides reach zero
		// early.
		this.animeQueue = Mathf.Max(0, this.animeQueue - 1);
	}

	/// <summary>
	/// アニメーション処理中かを判定する
	/// </summary>
	protected bool IsInAnimation()
	{
		return this.animeQueue > 0;
	}
	#endregion

	#region Unit Function

	#region Callback

	/// <summary>
	/// 素材のアイコンを操作した際のコールバック
	/// </summary>
	protected void OnClickUnitIconCallback(UnitMaterial mat, bool isSelected)
	{
		// Selection changes are ignored once the screen has left Base, and for materials that are
		// not units.
		if (this.status != ViewStatus.Base)
		{
			// 表示状態で無い場合は処理しない
			return;
		}
		if (!mat.IsUnit)
		{
			// ユニットで無い場合
			return;
		}

		// 選択したユニットデータを保持
		if (isSelected)
		{
			// 素材に選んだらユニットのステータスを表示
			this.equip.SetBase(mat.unit);
			// The base is stored in equip first, so the status and slot views read the rider just
			// chosen.
			this.unitStatus.SetUnit(this.equip.GetBase(), true);
			// 装着されている紋章のステータスを表示
			this.unitStatus.ShowStatus(this.equip.GetBase());
			this.unitEmblem.UpdateView();
		}
		else
		{
			// 素材の選択を解除した場合
			this.equip.Clear();
			this.unitStatus.SetEmpty(string.Empty);
		}
	}

	/// <summary>
	/// 素材選択時のコールバック
	/// </summary>
	protected void OnClickUnitSelectCallback()
	{
		// Without a chosen rider, the select button does not leave Base.
		if (!this.equip.HasBase())
		{
			// 基礎が無ければスルー
			return;
		}
		this.UpdateViewStatus(ViewStatus.Detail);
	}

	/// <summary>
	/// やめるボタンのコールバック
	/// </summary>
	protected void OnClickUnitChangeCallback()
	{
		// With pending temporary changes the user confirms first; the move to Base happens only
		// after save or discard, and not at all if the popup ends with Close.
		if (this.equip.IsFitting())
		{
			// 何かの装着操作をしていれば確認
			StartCoroutine(ShowAndWaitLeaveConfirmPopup(() =>
			{
				this.UpdateViewStatus(ViewStatus.Base);
			}));
		}
		else
		{
			this.UpdateViewStatus(ViewStatus.Base);
		}
	}

	/// <summary>
	/// 紋章スロットのアイコンのコールバック
	/// </summary>
	protected void OnClickEmblemIconCallback()
	{
		// The selected slot is copied into equip before the list reloads; in Edit, clicking
		// another slot only changes the selection without a transition.
		this.equip.SetSelectedSlot(this.unitEmblem.GetSelectedSlotIndex());
		this.emblemList.ReloadList();

		if (this.status == ViewStatus.Detail)
		{
			this.UpdateViewStatus(ViewStatus.Edit);
		}
	}

	/// <summary>
	/// 装着確定ボタンのコールバック
	/// </summary>
	protected void OnEquipConfirmedCallback()
	{
		// Saving is accepted only in Detail.
		if (this.status != ViewStatus.Detail)
		{
			return;
		}

		StartCoroutine(ExecuteEquip());
	}


	/// <summary>
	/// 装着リストのアイコンコールバック
	/// </summary>
	protected void OnClickListIconCallback(EmblemEquip ee)
	{
		if (!this.unitEmblem.IsSelected())
		{
			// スロットが選択していない場合
			return;
		}

		int index = this.unitEmblem.GetSelectedSlotIndex();
		// A dummy entry temporarily unequips the slot. An emblem that needs replacing from
		// elsewhere goes to the popup instead, whose close callback does the equip and refresh
		// itself, hence the early return.
		if (ee.IsDummy)
		{
			// ダミーの場合はリリース
			this.equip.UnequipTmp(index);
		}
		else
		{
			if (this.equip.IsNeedReplaceFromOther(ee))
			{
				// 確認ダイアログ表示
				ShowReplacePopup(index, ee);
				return;
			}

			// 置き換え関係無い場合はそのまま装着
			this.equip.EquipTmp(index, ee);
		}

		// 情報を再表示
		this.unitEmblem.UpdateView();
		// リストはリロード
		this.emblemList.UpdateList();
	}

	/// <summary>
	/// 装着リストポップアップを表示
	/// </summary>
	/// <param name="index">装着先のスロット番号</param>
	/// <param name="ee">装着する紋章</param>
	protected void ShowReplacePopup(int index, EmblemEquip ee)
	{
		if (this.replacePopup == null)
		{
			this.replacePopup = ModuleFactory.CreateModule<EmblemEquipReplacePopup>();
			// Equip is assigned only when the popup is first created; the shown code never
			// replaces this package's equip, so it stays current.
			this.replacePopup.Equip = this.equip;
		}

		Hashtable prams;
		prams = new Hashtable()
		{
			{EmblemEquipReplacePopup.Keys.EmblemEquip, ee}
		};
		Singleton<SceneManager>.Instance.AddPopup(this.replacePopup, string.Empty, (p) =>
		{
			var popup = p as EmblemEquipReplacePopup;
			// Closing without a selection leaves equip unchanged.
			if (popup == null || !popup.IsSelected)
			{
				// 選択出来てなければ何もしない
				return;
			}
			this.equip.EquipTmp(index, popup.Selected);
			// 情報を再表示
			this.unitEmblem.UpdateView();
			// リストはリロード
			this.emblemList.UpdateList();
		}, prams);
	}

	/// <summary>
	/// 装着リストの確定ボタンコールバック(特に何もしない)
	/// </summary>
	protected void OnClickListConfirmCallback()
	{
		// Moves back to Detail only from Edit; in other states the button has no effect here.
		if (this.status == ViewStatus.Edit)
		{
			this.UpdateViewStatus(ViewStatus.Detail);
		}
	}

	/// <summary>
	/// 素材選択モジュールの一覧情報を更新する
	/// </summary>
	protected void UpdateProtect()
	{
		this.unitSelect.List.RefreshList();
	}

	/// <summary>
	/// フッターからの遷移前処理
	/// </summary>
	protected bool OnFooterToNextScene(Button button)
	{
		// While a confirmation is pending, false is returned and the footer move stops. Once the
		// popup is answered with anything but Close, the same button's click is invoked again to
		// continue.
		if (this.equip.IsFitting())
		{
			// 何かの装着操作をしていれば確認
			this.StartCoroutine(this.ShowAndWaitLeaveConfirmPopup(() =>
			{
				button.onClick.Invoke();
			}));
			return false;
		}
		return true;
	}

	/// <summary>
	/// 離脱確認ポップアップを表示する
	/// </summary>
	private IEnumerator ShowAndWaitLeaveConfirmPopup(System.Action moveAction = null)
	{
		if (this.confirmPopup == null)
		{
			this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		Hashtable datas = new Hashtable();
		datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.YesNo);
		datas.Add(ConfirmPopup.keys.Size, new Vector2(754f, 372f));
		datas.Add(ConfirmPopup.keys.Yes, Singleton<LocaleTextManager>.Instance.GetText("DECK_LEAVECONFIRM_SAVE"));
		datas.Add(ConfirmPopup.keys.No, Singleton<LocaleTextManager>.Instance.GetText("DECK_LEAVECONFIRM_NOSAVE"));
		datas.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_LEAVECONFIRM_CONTENT"));
		// Closeボタンは表示しない
		datas.Add(ConfirmPopup.keys.CloseDisp, false);

		// Other remains if the callback receives something that is not a ConfirmPopup; then
		// nothing is saved or discarded, but moveAction still runs.
		ConfirmPopup.ConfirmResult ret = ConfirmPopup.ConfirmResult.Other;
		bool isClosed = false;
		Singleton<SceneManager>.Instance.AddPopup(
			this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("INFORMATION"),
			(p) =>
			{
				var popup = p as ConfirmPopup;
				if (popup != null)
				{
					ret = popup.Result;
				}
				isClosed = true;
			},
			datas);

		// 閉じられるのを待つ
		yield return new WaitUntil(() =>
		{
			return isClosed;
		});

		switch (ret)
		{
			case ConfirmPopup.ConfirmResult.Yes:
				// Yes saves and waits for the request, so moveAction runs only after the commit.
				yield return StartCoroutine(ExecuteEquip());
				break;
			case ConfirmPopup.ConfirmResult.No:
				// 一時装着情報を破棄
				this.equip.ReloadBase();
				// ReloadBase has just dropped the temporary slots, so both views are redrawn from
				// equip.
				this.unitEmblem.UpdateView();
				this.emblemList.UpdateList();
				break;
		}

		// Closeボタン以外で移動先アクションを呼ぶ
		if (moveAction != null && ret != ConfirmPopup.ConfirmResult.Close)
		{
			moveAction.Invoke();
		}
	}

	/// <summary>
	/// 装着情報を確定する
	/// </summary>
	protected IEnumerator ExecuteEquip()
	{
		// Without a base rider there is nothing to save, yet callers such as the leave popup still
		// continue afterwards.
		if (!this.equip.HasBase())
		{
			Debug.LogWarning("can not equip");
			yield break;
		}

		var service = new App.Service.EmblemService();
		// Sends the base rider id with the full temporary emblem id list; the local commit and
		// refreshes run only after this coroutine finishes.
		yield return StartCoroutine(service.RequestEquip(this.equip.GetBase().id, this.equip.GetTmpEmblemIds()));

		// 情報を更新する
		this.equip.Commit();
		this.unitEmblem.UpdateView();
		this.emblemList.ReloadList();

		// ライダーの紋章ステータスを更新
		this.unitStatus.UpdateStatus(this.equip.GetBase());

		// Equipping can change whether any rider has removable emblems, so the remove-all button
		// is rechecked.
		this.UpdateButtonView();

		// ユニットリストの防御表示を更新
		this.unitSelect.List.RefreshList();
	}
	#endregion
	#endregion

	#region RemoveAll
	/// <summary>
	/// すべての紋章を外すボタンのコールバック
	/// </summary>
	public void OnClickRemoveAllButton()
	{
		this.ShowUnequipAllConfirmPopup();
	}

	/// <summary>
	/// 紋章すべてリリース確認ダイアログを表示する
	/// </summary>
	private void ShowUnequipAllConfirmPopup()
	{
		if (this.unequipAllConfirmPopup == null)
		{
			this.unequipAllConfirmPopup = ModuleFactory.CreateModule<EmblemUnequipAllConfirmPopup>();
			this.unequipAllConfirmPopup.UnitSelectModule = this.unitSelect;
		}

		Singleton<SceneManager>.Instance.AddPopup(this.unequipAllConfirmPopup, string.Empty, (p) =>
		{
			// リリースに成功したか確認
			var popup = p as EmblemUnequipAllConfirmPopup;
			// Nothing is refreshed unless the popup reports that emblems were removed. Afterwards
			// equip is reloaded, so any temporary slot edits are discarded in favour of the
			// cleared state.
			if (popup == null || !popup.IsUnequiped())
			{
				// 失敗していたら何もしない
				return;
			}
			// ベースに選択されているライダーの装着情報を持つインスタンスの再読み込みを行う
			if (this.equip.HasBase())
			{
				this.unitStatus.UpdateStatus(this.equip.GetBase());
			}
			this.equip.ReloadBase();

			this.unitEmblem.UpdateView();

			// ボタンの表示を更新する
			this.UpdateButtonView();

			// ユニットリストの防御表示を更新
			this.unitSelect.List.RefreshList();

			// リリース成功したことを通知するポップアップを表示する
			this.ShowUnequipAllCompletePopup();
		}, null);
	}

	/// <summary>
	/// 紋章すべてリリース成功を表示する
	/// </summary>
	private void ShowUnequipAllCompletePopup()
	{
		// Shares the confirm popup instance with the leave confirmation, created by whichever is
		// needed first.
		if (this.confirmPopup == null)
		{
			this.confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}
		var prame = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		prame.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
		prame.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_UNEQUIP_ALL_COMPLETE_POPUP_TEXT"));
		Singleton<SceneManager>.Instance.AddPopup(this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_EQUIP_UNEQUIP_ALL_COMPLETE_POPUP_TITLE"), null, prame);
	}
	#endregion

	#region FooterMenu

	/// <summary>
	/// 戻るボタンのコールバック
	/// </summary>
	public void OnClickReturnButton()
	{
		// The cancel sound plays on every press, even when a confirmation follows.
		Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);

		if (this.equip.IsFitting())
		{
			// 何かの装着操作をしていれば確認
			StartCoroutine(ShowAndWaitLeaveConfirmPopup(BackToRiderTop));
		}
		else
		{
			BackToRiderTop();
		}
	}

	/// <summary>
	/// ライダー一覧に戻る
	/// </summary>
	protected void BackToRiderTop()
	{
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
	}
	#endregion

	#region Tutorial

	/// <summary>
	/// チュートリアルナビの機能チュートリアル再生処理
	/// </summary>
	private IEnumerator TryPlayFuncTutorialNavigation()
	{
		// Gives up unless the tutorial manager allows this navigation and some rider has a slot
		// for some emblem.
		if (!TutorialManager.Instance.CanPlayNavigation(TutorialManager.NavigationId.FuncEmblemEquip))
		{
			//チュートリアルのステップに紐づかない場合は何もしない
			yield break;
		}

		//ナビの再生に必要なパラメータを設定
		if (!this.TryInitFuncTutorialNavigationParams())
		{
			//パラメータを作成できなかった場合は処理終了
			yield break;
		}

		this.unitSelect.InitTutorial(this.tutorialCandidateRider);

		//すべて揃ったら
		TutorialManager.Instance.onNavigationCallback = this.OnNavigationSystemCallback;
		// The callback is installed only for this navigation and is cleared once PlayNavigation
		// completes.
		yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncEmblemEquip, false));
		TutorialManager.Instance.onNavigationCallback = null;
	}

	/// <summary>
	/// チュートリアルナビの機能チュートリアル再生に必要なパラメータ作成
	/// </summary>
	private bool TryInitFuncTutorialNavigationParams()
	{
		int slotNo;
		var emblemIdToEquipDict = EmblemEquip.CreateDict();
		// Takes the first emblem and rider pair whose rider reports a usable slot. The emblem loop
		// is the outer one, so the iteration order of CreateDict decides the pick. The rider,
		// emblem and slot are stored for the later steps.
		foreach (var emblemEquip in emblemIdToEquipDict.Values)
		{
			foreach (var rider in UserData.Unit.List)
			{
				if (rider.TryGetSlotNoCanEquipEmblemOnTutorial(emblemEquip, out slotNo))
				{
					this.tutorialCandidateRider = rider;
					this.tutorialEmblemEquip = emblemEquip;
					this.tutorialSlotNo = slotNo;

					Debug.LogWarningFormat("slotNo:{0} uu:{1} emblem:{2}", this.tutorialSlotNo, rider.unit.name, emblemEquip.emblem.name);

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// システムのコールバック
	/// </summary>
	private IEnumerator OnNavigationSystemCallback(string key)
	{
		// Each navigation key replays the handler a user tap would trigger, and unknown keys do
		// nothing. categorySelectFocus has to run before categoryWaitSelect, because it stores the
		// icon the later step selects.
		switch (key)
		{
			case "selectRiderBase":
				yield return StartCoroutine(this.FuncTutorialSelectRiderBase());
				break;

			case "confirmRider":
				this.OnClickUnitSelectCallback();
				break;

			case "categorySelectFocus":
				yield return StartCoroutine(this.FuncTutorialCategorySelectFocus());
				break;

			case "categoryWaitSelect":
				yield return StartCoroutine(this.FuncTutorialCategoryWaitSelect());
				break;

			case "emblemWaitSelect":
				// Passes the stored emblem as if it were tapped in the list; this needs a slot
				// already selected, otherwise the callback returns.
				this.OnClickListIconCallback(this.tutorialEmblemEquip);
				break;

			case "emblemSelectConfirm":
				this.OnClickListConfirmCallback();
				break;

			case "emblemWaitSave":
				this.unitEmblem.OnClickConfirmButton();
				break;

			case "emblemSaveFinish":
				this.unitEmblem.ForceCloseConfirmPopupWithOK();
				break;
		}

		yield break;
	}

	/// <summary>
	/// チュートリアルで紹介する装着用のベースライダー(Materialの方)を選択する
	/// </summary>
	private IEnumerator FuncTutorialSelectRiderBase()
	{
		// Looks up the candidate rider in the select list by id. Selecting it goes through
		// OnClickUnitIconCallback, which only acts while the screen is in Base.
		var material = this.unitSelect.UnitMaterialList.Find(t =>
		{
			return t != null &&
					t.IsUnit &&
					t.unit != null &&
					t.unit.id == this.tutorialCandidateRider.id;
		});

		if (material != null)
		{
			this.unitSelect.UpdateSelect(material);

			this.OnClickUnitIconCallback(material, true);
		}
		else
		{
			Debug.LogWarning("Clicked Rider Material not found");
		}

		yield break;
	}


	/// <summary>
	/// Slot number chosen in TryInitFuncTutorialNavigationParams.
	/// </summary>
	private int tutorialSlotNo;
	/// <summary>
	/// チュートリアルの対象になる紋章スロットを示す
	/// </summary>
	protected IEnumerator FuncTutorialCategorySelectFocus()
	{
		var icon = this.unitEmblem.GetTutorialEmblemCategoryTarget(this.tutorialSlotNo);
		if (icon == null)
		{
			Debug.LogWarning("Target Category slot icon not found");
			yield break;
		}

		this.tutorialEmblemIcon = icon;

		// Converts the icon to screen space through the UI camera; the focus box is 110 by 100 and
		// shifted 5 left and 15 up from that point.
		var pos = SceneManager.Instance.UiCamera.WorldToScreenPoint(icon.gameObject.transform.position);

		var nav = TutorialManager.Instance.GetNavi();
		nav.ShowFocusByScreenPos(new Vector2(110f, 100f), new Vector3(pos.x - 5f, pos.y + 15f));

		var command = TutorialManager.Instance.GetNavi().GetCurrentCommnad();
		var x = command.GetIntValue(NavigationKeys.Arrow_OffsetScreenX);
		var y = command.GetIntValue(NavigationKeys.Arrow_OffsetScreenY);
		var duration = command.GetFloatValue(NavigationKeys.Arrow_Duration);
		var loopCount = command.GetIntValue(NavigationKeys.Arrow_LoopCount);

		// The pointer coroutine is not awaited, so this step returns while it animates.
		this.StartCoroutine(nav.PointerAppearScreenSpace(pos, new Vector2(x, y), duration, loopCount));
	}

	/// <summary>
	/// Icon found by the focus step and read by the wait-select step.
	/// </summary>
	private EmblemIcon tutorialEmblemIcon;
	/// <summary>
	/// チュートリアルの対象紋章スロットアイコンを選択, リストの更新
	/// </summary>
	protected IEnumerator FuncTutorialCategoryWaitSelect()
	{
		if (this.tutorialEmblemIcon != null)
		{
			// Selects the slot found earlier and prepares the list for the stored emblem; if the
			// focus step found no icon, both are skipped.
			this.unitEmblem.SelectEmblemIcon(this.tutorialEmblemIcon);
			this.emblemList.PrepareEmblemWaitSelect(this.tutorialEmblemEquip);
		}
		else
		{
			Debug.LogWarning("Tutorial Target Emblem Icon is null");
		}

		yield break;
	}

	#endregion
}
