/*
 * Drives the dliver enhance screen, which has three modules: the unit select list, the rider
 * status menu and the material menu. They slide between a Base layout and an Enhance layout.
 * Picking a unit icon stores that rider as the base in updateData and shows its status. The select
 * button either opens a growth-tree popup, whose choice is sent to the server before switching
 * layouts, or switches straight to Enhance. In Enhance, the enhance button opens a diff popup, and
 * confirming it sends the level-up request and moves to the play scene with updateData's animation
 * parameters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.Rider.Common;
using UI.Module.Rider.Dliver;
using App.Model.UnitUpdate.Dliver;
using App.Service;

public class RiderDliverEnhancePackage : PackageBase {
	protected enum ViewState
	{
		Base,
		Enhance
	}

	[SerializeField] protected DliverUnitSelectModule unitSelect;
	[SerializeField] protected RiderStatusMenuModule unitStatus;
	[SerializeField] protected DliverEnhanceMaterialMenuModule materialMenu;

	private ViewState state = ViewState.Base;
	/// <summary>
	/// Anchor x for each module in each layout. For example, going to Enhance moves the select list
	/// from -265 to -1000, off to the left, and the material menu from 1032 to 268.
	/// </summary>
	private Dictionary<
		ViewState,
		Dictionary<System.Type, int>
	> viewPositions = new Dictionary<ViewState, Dictionary<System.Type, int>> {
		{
			ViewState.Base,
			new Dictionary<System.Type, int> {
				{typeof(DliverUnitSelectModule), -265},
				{typeof(RiderStatusMenuModule), 222},
				{typeof(DliverEnhanceMaterialMenuModule), 1032}
			}
		},
		{
			ViewState.Enhance,
			new Dictionary<System.Type, int> {
				{typeof(DliverUnitSelectModule), -1000},
				{typeof(RiderStatusMenuModule), -216},
				{typeof(DliverEnhanceMaterialMenuModule), 268}
			}
		},
	};

	protected DliverGrowthTreeSelectPopup growthTreeSelectPopup;
	protected RiderDiffPopup diffPopup;
	protected ConfirmPopup confirmPopup;

	/// <summary>
	/// Counts slide tweens still running. The overlay collider stays on until this count drops back
	/// to zero.
	/// </summary>
	protected int animeQueue;
	protected Enhance updateData = new Enhance();

	public RiderDliverEnhancePackage () : base() {
	}

	public override System.Collections.IEnumerator OnCreate(System.Collections.Hashtable sceneParams)
	{
		// The modules are initialized by the call without parameters first, so the list exists
		// before a unit is reselected from it.
		yield return OnCreate();

		// "Unit" is passed when returning from the result scene. The rider with that id is
		// selected again and becomes the base.
		if (sceneParams.ContainsKey("Unit")) {
			App.Model.UserRider target = sceneParams["Unit"] as App.Model.UserRider;
			unitSelect.UpdateSelect(
				unitSelect.List.GetList<App.Model.UnitUpdate.UnitMaterial>().Find(
					(App.Model.UnitUpdate.UnitMaterial d) => (d.IsUnit && d.unit.id == target.id)
				)
			);
			UpdateUnitStatus(target);
			unitStatus.ShowStatus(target);
		}

	}

	public override System.Collections.IEnumerator OnCreate()
	{
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(
			Singleton<LocaleTextManager>.Instance.GetText("HEADER_BUTTON_RIDER"),
			this.OnReturnButton
		);

		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(UI.Module.Common.Header.HeaderMenuModule.FormType.Minimum);

		// The IsInitialize guards keep Initialize from running twice. The callbacks below are
		// assigned again on every create.
		if (!unitSelect.IsInitialize) {
			unitSelect.Initialize();
			unitSelect.UpdateView();
		}

		unitSelect.OnClickIconCallback = OnClickUnitIconCallback;
		unitSelect.OnClickSelectCallback = OnClickUnitSelectCallback;

		if (!unitStatus.IsInitialize) {
			unitStatus.Initialize();
		}
		unitStatus.SetButtonType(RiderStatusMenuModule.ButtonType.None);
		unitStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("DLIVER_ENHANCE_UNIT_EMPTY"));
		unitStatus.ChangeButtonCallback = this.OnClickUnitChangeCallback;
		unitStatus.UpdateProtectCallback = this.UpdateProtect;
		unitStatus.SetEmpty(string.Empty);

		materialMenu.Initialize();
		materialMenu.OnClickEnhanceButtonCallback = this.OnEnhanceButton;

		yield return base.OnCreate();
	}

	public override void OnFinish() {
		base.OnFinish();

		if (unitStatus.IsInitialize) {
			unitStatus.Destroy();
		}
		if (unitSelect.IsInitialize) {
			unitSelect.Destroy();
		}
		if (materialMenu.IsInitialize) {
			materialMenu.Destroy();
		}

		if (growthTreeSelectPopup != null) {
			UnityEngine.Object.Destroy(growthTreeSelectPopup.gameObject);
			growthTreeSelectPopup = null;
		}
		if (diffPopup != null) {
			diffPopup.Destroy();
			UnityEngine.Object.Destroy(diffPopup.gameObject);
		}
		if (confirmPopup != null) {
			UnityEngine.Object.Destroy(confirmPopup.gameObject);
			confirmPopup = null;
		}
	}

	private void UpdateViewState(ViewState newState)
	{
		if (state == newState) return;
		switch(newState) {
		case ViewState.Base:
			unitStatus.SetButtonDetail();
			break;
		case ViewState.Enhance:
			// If there is no base, the rider has no dliver, or no growth tree is chosen, the
			// method returns before state changes and before anything slides.
			if (!updateData.HasBase()) return;
			App.Model.UserRider baseRider = updateData.GetBase();
			if (!baseRider.unit.HasDliver() || !baseRider.IsSelectDliverGrowthTree()) return;
			materialMenu.UpdateView(updateData);
			unitStatus.SetButtonChange();
			break;
		}

		state = newState;
		// Input is blocked here. The three slides below raise animeQueue to 3, and
		// OnCompleteAnimation releases the block only after the third tween finishes.
		Singleton<SceneManager>.Instance.SetOverlayCollider(true);
		Dictionary<System.Type, int> pos = viewPositions[newState];
		SlideAnimation(unitSelect.gameObject, pos[typeof(DliverUnitSelectModule)]);
		SlideAnimation(unitStatus.gameObject, pos[typeof(RiderStatusMenuModule)]);
		SlideAnimation(materialMenu.gameObject, pos[typeof(DliverEnhanceMaterialMenuModule)]);
	}
	protected void SlideAnimation(GameObject target, float x)
	{
		++animeQueue;
		// The tween moves the anchor x over 0.3 s. When it finishes, it sends the
		// "OnCompleteAnimation" message to this object by name, so renaming that method would stop
		// the block from ever being released.
		iTween.MoveTo(target, iTween.Hash(
			"x", x,
			"time", 0.3f,
			"easetype", iTween.EaseType.easeOutQuad,
			"isAnchors", true,
			"oncomplete", "OnCompleteAnimation",
			"oncompletetarget", this.gameObject
		));
	}
	protected void OnCompleteAnimation()
	{
		// Mathf.Max keeps the count from going below 0 if extra completions arrive.
		animeQueue = Mathf.Max(0, animeQueue - 1);
		if (animeQueue > 0) return;
		Singleton<SceneManager>.Instance.SetOverlayCollider(false);
	}

	/// <summary>
	/// ヘッダー 上部戻るボタンのコールバック.
	/// </summary>
	private void OnReturnButton()
	{
		Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.CancelOrBack);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
	}
	private void OnClickUnitIconCallback(App.Model.UnitUpdate.UnitMaterial mat, bool isSelected)
	{
		// Icon clicks are ignored in the Enhance layout. Any click here resets updateData before
		// the base is set again.
		if (state != ViewState.Base) return;
		updateData.Clear();

		if (isSelected) {
			UpdateUnitStatus(mat.unit);
			unitStatus.ShowStatus(mat.unit);
		}
		else {
			updateData.Clear();
			unitStatus.SetEmpty(string.Empty);
		}
		return;
	}
	private void OnClickUnitSelectCallback()
	{
		if (!updateData.HasBase()) return;
		App.Model.UserRider baseRider = updateData.GetBase();
		if (!baseRider.unit.HasDliver()) return;
		if (!baseRider.IsSelectDliverGrowthTree()) {
			// The popup is created once and reused. Its selection leads to SetGrowthTree through
			// OnGrowthTreeSelectedCallback.
			if (growthTreeSelectPopup == null) {
				growthTreeSelectPopup = ModuleFactory.CreateModule<DliverGrowthTreeSelectPopup>();
				growthTreeSelectPopup.OnSelectedCallback = OnGrowthTreeSelectedCallback;
			}
			System.Collections.Hashtable param = new System.Collections.Hashtable();
			param["Dliver"] = baseRider.unit.GetDliver();
			Singleton<SceneManager>.Instance.AddPopup(
				growthTreeSelectPopup,
				Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GROWTH_TREE_SELECT_POPUP_TITLE"),
				null,
				CanvasLabel.ForeFront,
				param
			);
		}
		else {
			UpdateViewState(ViewState.Enhance);
		}
	}

	private void OnGrowthTreeSelectedCallback(int growthTreeNum)
	{
		if(!updateData.HasBase()) return;
		StartCoroutine(SetGrowthTree(growthTreeNum));
	}

	protected IEnumerator SetGrowthTree(int growthTreeNum)
	{
		DliverService service = new DliverService();

		// Waits for the request to finish. A null or error response ends the coroutine and leaves
		// the layout unchanged.
		yield return StartCoroutine(service.RequestDliverSetGrowthTree(updateData.GetBase().id, growthTreeNum));

		if (service.ResponseDliverSetGrowthTree == null) {
			yield break;
		}
		if (service.ResponseDliverSetGrowthTree.IsError) {
			// いわゆる通常のResposeError.
			yield break;
		}

		App.Model.UserRider responseRider = service.ResponseDliverSetGrowthTree.after;
		// The responded rider replaces the stored unit, the base and the status. The list is then
		// reloaded, and the same rider is selected again by id.
		UserData.Unit.UpdateUnit(responseRider);
		UpdateUnitStatus(responseRider);
		unitSelect.Reload();
		unitSelect.UpdateSelect(
			unitSelect.List.GetList<App.Model.UnitUpdate.UnitMaterial>().Find(
				(App.Model.UnitUpdate.UnitMaterial d) => (d.IsUnit && d.unit.id == responseRider.id)
			)
		);
		// Switches to Enhance only if the response shows a growth tree is now chosen.
		if (updateData.GetBase().IsSelectDliverGrowthTree()) {
			UpdateViewState(ViewState.Enhance);
		}
	}

	protected void OnClickUnitChangeCallback()
	{
		UpdateViewState(ViewState.Base);
	}

	protected void UpdateProtect()
	{
		unitSelect.List.RefreshList();
	}

	protected void OnEnhanceButton()
	{
		if (!updateData.HasBase()) return;

		if (diffPopup == null) {
			diffPopup = ModuleFactory.CreateModule<RiderDiffPopup>();
			diffPopup.ConfirmButtonCallBack = this.OnClickDiffConfirmButton;
			// The popup is created once and keeps its callbacks. Each opening passes the current
			// updateData and the localized button label.
			diffPopup.SetUpdateProtectCallback(UpdateProtect);
		}

		System.Collections.Hashtable diffPopupParam = new System.Collections.Hashtable();
		diffPopupParam.Add("UpdateData", updateData);
		diffPopupParam.Add("ButtonText", Singleton<LocaleTextManager>.Instance.GetText("ENHANCE"));

		Singleton<SceneManager>.Instance.AddPopup(
			diffPopup,
			Singleton<LocaleTextManager>.Instance.GetText("DLIVER_GRADEUP_DIFF_POPUP_TITLE"),
			null,
			CanvasLabel.ForeFront,
			diffPopupParam
		);
	}

	protected void OnClickDiffConfirmButton()
	{
		// When CanUpdate is false, the method only logs a warning and sends no request.
		if (!updateData.CanUpdate()) {
			Debug.LogWarning("can not evolve now");
			return;
		}
		StartCoroutine(EnhanceExecute());
	}

	protected IEnumerator EnhanceExecute()
	{
		// ダイバー進化 API.
		DliverService service = new DliverService();
		yield return StartCoroutine(service.RequestDliverLevelup(updateData));
		if (service.ResponseDliverLevelup == null) {
			yield break;
		}
		if (service.ResponseDliverLevelup.IsError) {
			// いわゆる通常のResposeError.
			yield break;
		}
		// The response is stored into updateData before the transition, so GetAnimationParams
		// already reflects the result when the play scene receives it.
		updateData.Updated(service.ResponseDliverLevelup);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderDliverEnhancePlay, true, UI.TransitionEffect.EffectType.None, updateData.GetAnimationParams(), false);
	}

	protected void UpdateUnitStatus(App.Model.UserRider userRider)
	{
		// Keeps updateData's base and the status display on the same rider.
		updateData.SetBase(userRider);
		unitStatus.SetUnit(userRider, true);
	}

	private void ShowConfirmPopup(
		string titleKey,
		string textKey,
		CanvasLabel label = CanvasLabel.ForeFront,
		System.Action<PopupBase> onClose = null,
		System.Collections.Hashtable addParams = null
	)
	{
		// Resolves textKey into localized text, then passes that text on as the note.
		ShowConfirmPopupTextNote(
			titleKey,
			Singleton<LocaleTextManager>.Instance.GetText(textKey),
			label,
			onClose,
			addParams
		);
	}
	private void ShowConfirmPopupTextNote(
		string titleKey,
		string textNote,
		CanvasLabel label = CanvasLabel.ForeFront,
		System.Action<PopupBase> onClose = null,
		System.Collections.Hashtable addParams = null
	)
	{
		if (confirmPopup == null) {
			confirmPopup = ModuleFactory.CreateModule<ConfirmPopup>();
		}

		// Starts from the SimpleMessage preset with the note added. Entries in addParams then
		// replace matching keys or add new ones; checking ContainsKey avoids the exception
		// Hashtable.Add throws for a duplicate key.
		System.Collections.Hashtable param = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		param.Add(ConfirmPopup.keys.Note, textNote);
		if (addParams != null) {
			foreach (System.Collections.DictionaryEntry entry in addParams) {
				if (param.ContainsKey(entry.Key)) {
					param[entry.Key] = entry.Value;
				}
				else {
					param.Add(entry.Key, entry.Value);
				}
			}
		}
		Singleton<SceneManager>.Instance.AddPopup(
			confirmPopup,
			Singleton<LocaleTextManager>.Instance.GetText(titleKey),
			onClose,
			label,
			param
		);
	}
}
