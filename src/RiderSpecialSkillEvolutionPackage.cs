/*
 * Runs the special-skill evolution screen in two view states: choosing a base rider, and choosing
 * an evolution for it. SetState records the previous state and slides three modules into place
 * with iTween. A counter of unfinished tweens blocks further state changes until the slides end.
 * One Evolution model is shared by all modules; when scene params carry it under "Evolved", the
 * screen opens directly in the Evolution state. Confirming in the popup sends the request, and on
 * success the chosen item is consumed and the play scene is loaded with the model's animation
 * params.
 */
using System.Collections;
using UI.Module.Common.Header;
using UI.Module.Common.Popup;
using UI.Module.Rider.Common;
using UI.Module.Rider.SpecialSkillEvolution;
using UnityEngine;

public class RiderSpecialSkillEvolutionPackage : PackageBase
{
	/// <summary>
	/// None is only the starting value; SetState then moves between SelectBase and Evolution.
	/// </summary>
	protected enum ViewState
	{
		None,
		SelectBase,
		Evolution
	}

	/// <summary>
	/// Anchored x targets for AlignModules; the Slide values are always passed with oncompleteHide
	/// set, so a module sent there is deactivated once it arrives.
	/// </summary>
	private const float BaseSelectPos = -266f;

	private const float SlideBaseSelectL = -1000f;

	private const float BaseStatusPos1 = 218f;

	private const float BaseStatusPos2 = -211f;

	private const float BaseStatusSlideL = -1484f;

	private const float MaterialStockPos = 273f;

	private const float MaterialStockSlideR = 1000f;

	private const float MaterialStockSlideL = -1000f;

	[SerializeField]
	protected SpecialSkillEvolutionUnitSelectModule baseSelect;

	[SerializeField]
	protected RiderStatusMenuModule baseStatus;

	[SerializeField]
	protected SpecialSkillEvolutionMaterialMenuModule materialItem;

	private ViewState nowState = ViewState.None;

	/// <summary>
	/// Lets AlignModules tell whether the material panel has been shown and must slide out.
	/// </summary>
	private ViewState oldState = ViewState.None;

	protected SpecialSkillEvolutionConfirmPopup evolutionConfirmPopup;

	private UI.Module.Common.ConfirmPopup confirmPopup;

	/// <summary>
	/// Tweens started by SildeModule and not yet completed; IsInAnimation is true while this is
	/// above zero.
	/// </summary>
	protected int animeQueue;

	protected Hashtable sceneParams;

	protected App.Model.UnitUpdate.SpecialSkill.Evolution evolution = new App.Model.UnitUpdate.SpecialSkill.Evolution();

	/// <summary>
	/// User item matching the last clicked stock icon; one unit is consumed after a successful
	/// request.
	/// </summary>
	protected App.Model.UserItem useItem;

	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		if (sceneParams.ContainsKey("Evolved"))
		{
			// A base carried in from the scene params makes OnCreate open directly in the
			// Evolution state.
			evolution = (App.Model.UnitUpdate.SpecialSkill.Evolution)sceneParams["Evolved"];
		}
		yield return StartCoroutine(OnCreate());
	}

	public override IEnumerator OnCreate()
	{
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("HEADER_BUTTON_RIDER"), OnReturnButton);
		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		// Initialization is skipped for modules that report themselves initialized, while the
		// callbacks below are reassigned every time.
		if (!baseSelect.IsInitialize)
		{
			baseSelect.InitializeEvolution(evolution);
			baseSelect.UpdateView();
		}
		baseSelect.OnClickIconCallback = OnIconBaseButton;
		baseSelect.OnClickSelectCallback = OnIconBaseConfirmButton;
		if (!baseStatus.IsInitialize)
		{
			baseStatus.Initialize();
		}
		baseStatus.ChangeButtonCallback = OnReturnSelectBaseButton;
		baseStatus.UpdateProtectCallback = UpdateProtect;
		baseStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.None);
		baseStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("EVOLUTION_BASE"));
		baseStatus.SetEmpty(string.Empty);
		materialItem.Initialize();
		materialItem.OnClickIconCallback = OnClickStockIcon;
		materialItem.OnClickEvolutionButtonCallback = OnPowerupButton;
		// Hidden at start; moving to the Evolution state reactivates it through SildeModule and
		// RestartModule.
		materialItem.gameObject.SetActive(false);
		if (evolution.HasBase())
		{
			baseStatus.SetUnit(evolution.GetBase(), true);
			baseStatus.ShowStatus(evolution.GetBase());
			baseStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.Change);
			materialItem.UpdateList(evolution.GetBase());
			// Placed without animation, so the state changes from None to Evolution and the
			// modules jump to place before the frame wait.
			SetState(ViewState.Evolution, false);
			yield return new WaitForEndOfFrame();
		}
		yield return StartCoroutine(base.OnCreate());
	}

	public override void OnFinish()
	{
		base.OnFinish();
		baseSelect.Destroy();
		if (baseStatus.IsInitialize)
		{
			baseStatus.Destroy();
		}
		if (materialItem.IsInitialize)
		{
			materialItem.Destroy();
		}
		if (evolutionConfirmPopup != null)
		{
			Object.Destroy(evolutionConfirmPopup.gameObject);
			evolutionConfirmPopup = null;
		}
		if (confirmPopup != null)
		{
			Object.Destroy(confirmPopup.gameObject);
			confirmPopup = null;
		}
	}

	public override IEnumerator InAnimation()
	{
		// With a base already set, OnCreate has placed the modules, and base.InAnimation is
		// skipped entirely.
		if (!evolution.HasBase())
		{
			SetState(ViewState.SelectBase);
			yield return StartCoroutine(base.InAnimation());
		}
	}

	private void SetState(ViewState state, bool isAnimation = true)
	{
		// A request for the current state, or one made while tweens run, is dropped; for example a
		// click during the 0.3 s slide does nothing and oldState is kept.
		if (nowState != state && !IsInAnimation())
		{
			oldState = nowState;
			nowState = state;
			AlignModules(isAnimation);
		}
	}

	private void AlignModules(bool isAnimation = true)
	{
		switch (nowState)
		{
		case ViewState.SelectBase:
			SildeModule(baseSelect.gameObject, BaseSelectPos, false, isAnimation);
			SildeModule(baseStatus.gameObject, BaseStatusPos1, false, isAnimation);
			// The material panel slides out only when leaving Evolution; coming from None it has
			// never been shown.
			if (oldState == ViewState.Evolution)
			{
				SildeModule(materialItem.gameObject, MaterialStockSlideR, true, isAnimation);
			}
			break;
		case ViewState.Evolution:
			SildeModule(baseSelect.gameObject, SlideBaseSelectL, true, isAnimation);
			SildeModule(baseStatus.gameObject, BaseStatusPos2, false, isAnimation);
			SildeModule(materialItem.gameObject, MaterialStockPos, false, isAnimation);
			break;
		}
		UpdateModuleViews();
	}

	protected void SildeModule(GameObject target, float x, bool oncompleteHide, bool isAnimation = true)
	{
		// An already inactive module that is to end hidden is moved instantly instead of being
		// reactivated for a tween.
		if (!target.activeSelf && oncompleteHide)
		{
			isAnimation = false;
		}
		if (isAnimation)
		{
			// Incremented before the tween starts; OnCompleteAnimation, called by iTween on this
			// package's gameObject with the args table, decrements it.
			animeQueue++;
			RestartModule(target);
			Hashtable hashtable = new Hashtable();
			hashtable.Add("oncompleteHide", oncompleteHide);
			hashtable.Add("target", target);
			Hashtable args = hashtable;
			iTween.MoveTo(target, iTween.Hash("x", x, "time", 0.3f, "easetype", iTween.EaseType.easeOutQuad, "isAnchors", true, "oncomplete", "OnCompleteAnimation", "oncompletetarget", base.gameObject, "oncompleteparams", args));
		}
		else
		{
			if (oncompleteHide)
			{
				target.SetActive(false);
			}
			else
			{
				RestartModule(target);
			}
			// The instant path sets only the local x, keeping y and z.
			target.transform.localPosition = new Vector3(x, target.transform.localPosition.y, target.transform.localPosition.z);
		}
	}

	protected void OnCompleteAnimation(Hashtable oncompleteHideHash)
	{
		// Clamped so the counter never drops below zero.
		animeQueue = Mathf.Max(0, animeQueue - 1);
		bool flag = (bool)oncompleteHideHash["oncompleteHide"];
		GameObject gameObject = oncompleteHideHash["target"] as GameObject;
		if (flag && gameObject != null)
		{
			gameObject.SetActive(false);
		}
	}

	protected bool IsInAnimation()
	{
		return animeQueue > 0;
	}

	protected void UpdateModuleViews()
	{
		// All refreshing, including the status panel and material list, is skipped while the base
		// list is inactive.
		if (baseSelect.gameObject.activeSelf)
		{
			baseSelect.List.RefreshList();
			if (evolution.HasBase())
			{
				baseStatus.UpdateStatus(evolution.GetBase());
				materialItem.UpdateList(evolution.GetBase());
			}
		}
	}

	protected void RestartModule(GameObject target)
	{
		// Only a target that was inactive is reactivated, and only the base list is also
		// restarted; an active target is left alone.
		if (!(target == null) && !target.activeSelf)
		{
			target.SetActive(true);
			if (target == baseSelect.gameObject)
			{
				baseSelect.List.Restart();
			}
		}
	}

	private void OnReturnButton()
	{
		Singleton<App.SoundManager>.Instance.PlaySE(App.SeId.CancelOrBack);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
	}

	private void OnIconBaseButton(App.Model.UnitUpdate.UnitMaterial um, bool isSelected)
	{
		if (nowState == ViewState.SelectBase)
		{
			// Every click clears the model, so a deselect or a non-unit icon leaves no base, and
			// the confirm button then does nothing.
			evolution.Clear();
			if (um.IsUnit && isSelected)
			{
				evolution.SetBase(um.unit);
				baseStatus.SetUnit(um.unit, true);
				baseStatus.ShowStatus(um.unit);
			}
			UpdateModuleViews();
		}
	}

	private void OnIconBaseConfirmButton()
	{
		if (evolution.HasBase())
		{
			SetState(ViewState.Evolution);
			baseStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.Change);
		}
	}

	protected void OnReturnSelectBaseButton()
	{
		SetState(ViewState.SelectBase);
		baseStatus.SetButtonType(UI.Module.Rider.Common.RiderStatusMenuModule.ButtonType.Detail);
	}

	protected void UpdateProtect()
	{
		baseSelect.List.RefreshList();
	}

	protected void OnClickStockIcon(App.Model.SpecialSkillEvolution evo)
	{
		// Without a base, the click only forgets the previously chosen item.
		if (!evolution.HasBase())
		{
			useItem = null;
			return;
		}
		evolution.SetEvorution(evo);
		// The item whose id matches the evolution's id is looked up in the user's items for later
		// consumption.
		UserData.Item.TryGetById(evo.id, out useItem);
	}

	protected void OnPowerupButton(App.Model.SpecialSkillEvolution evorution)
	{
		// Clicks are ignored while the confirm popup is already showing.
		if (!(evolutionConfirmPopup != null) || !evolutionConfirmPopup.IsShow)
		{
			evolution.SetEvorution(evorution);
			ShowEvolutionConfirmPopup();
		}
	}

	protected void ShowEvolutionConfirmPopup()
	{
		if (evolutionConfirmPopup == null)
		{
			evolutionConfirmPopup = ModuleFactory.CreateModule<SpecialSkillEvolutionConfirmPopup>();
			evolutionConfirmPopup.EvolutionButtonCallBack = OnEvolutionConfirmOkButton;
			evolutionConfirmPopup.HideFinishCallBack = null;
		}
		evolutionConfirmPopup.UpdateView(evolution.GetBase(), SpecialSkillEvolutionConfirmPopup.DialogMode.Confirm);
		Singleton<SceneManager>.Instance.AddPopup(evolutionConfirmPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_CONFIRM_POPUP_TITLE"), null, CanvasLabel.ForeFront, null);
	}

	private void ShowConfirmPopup(string titleKey, string textKey, CanvasLabel label = CanvasLabel.ForeFront, System.Action<PopupBase> onClose = null, Hashtable addParams = null)
	{
		ShowConfirmPopupTextNote(titleKey, Singleton<LocaleTextManager>.Instance.GetText(textKey), label, onClose, addParams);
	}

	private void ShowConfirmPopupTextNote(string titleKey, string textNote, CanvasLabel label = CanvasLabel.ForeFront, System.Action<PopupBase> onClose = null, Hashtable addParams = null)
	{
		if (confirmPopup == null)
		{
			confirmPopup = ModuleFactory.CreateModule<UI.Module.Common.ConfirmPopup>();
		}
		Hashtable preset = UI.Module.Common.ConfirmPopup.GetPreset(UI.Module.Common.ConfirmPopup.PresetKey.SimpleMessage);
		preset.Add(UI.Module.Common.ConfirmPopup.keys.Note, textNote);
		if (addParams != null)
		{
			// Each extra parameter replaces a preset value with the same key or is added as a new
			// one.
			foreach (DictionaryEntry addParam in addParams)
			{
				if (preset.ContainsKey(addParam.Key))
				{
					preset[addParam.Key] = addParam.Value;
				}
				else
				{
					preset.Add(addParam.Key, addParam.Value);
				}
			}
		}
		Singleton<SceneManager>.Instance.AddPopup(confirmPopup, Singleton<LocaleTextManager>.Instance.GetText(titleKey), onClose, label, preset);
	}

	protected void OnClickPreMaterialIcon(App.Model.UnitUpdate.UnitMaterial mat)
	{
		OnRarityConfirm(mat);
	}

	private void OnEvolutionConfirmOkButton()
	{
		StartCoroutine(EvolutionExecuteAndShowAnimation());
	}

	private IEnumerator EvolutionExecuteAndShowAnimation()
	{
		yield return StartCoroutine(EvolutionExecute());
	}

	private IEnumerator EvolutionExecute()
	{
		App.Service.SpecialSkillEvolutionService service = new App.Service.SpecialSkillEvolutionService();
		yield return StartCoroutine(service.RequestSpecialSkillEvolution(evolution));
		// A null or error response ends the coroutine without updating the model or consuming the
		// item.
		if (service.ResponseSpecialSkillEvolution == null || service.ResponseSpecialSkillEvolution.IsError)
		{
			yield break;
		}
		evolution.Updated(service.ResponseSpecialSkillEvolution);
		if (useItem != null)
		{
			useItem.Consume(1);
		}
		// Waits one frame after the updates before changing scene.
		yield return null;
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderSpecialSkillEvolutionPlay, true, UI.TransitionEffect.EffectType.None, evolution.GetAnimationParams());
	}

	public override void OnFinishOutAnimation()
	{
		Singleton<SceneManager>.Instance.SetOverlayCollider(false);
	}

	public void OnRarityConfirm(App.Model.UnitUpdate.UnitMaterial mat)
	{
		// The notice text is formatted with the material item's name and shown under the "CONFIRM"
		// title key.
		string text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("UNIT_RANKUP_NOTICE"), mat.item.Item.name);
		ShowConfirmPopupTextNote("CONFIRM", text);
	}
}
