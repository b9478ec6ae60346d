/*
 * Runs the rider power-up screen as three steps: pick a base rider, review the pending power-up,
 * then pick materials. One Enhance model is shared by both selection panels, so a choice on one
 * panel shows on the others. Every step change goes through SetState, which slides the five panels
 * to fixed x positions with iTween and hides a panel once it has slid out. A count of running
 * tweens blocks step changes until all slides finish. Confirming sends the request through
 * UnitService and opens the play scene if the model reports an update, and a tutorial can drive
 * the same flow by named keys.
 */
using App;
using System;
using System.Linq;
using App.Model;
using App.Service;
using App.Model.UnitUpdate;
using App.Model.UnitUpdate.Enhance;
using UI.Module.Common.Popup;
using UI.Module.Rider.Common;
using UI.Module.Rider.Powerup;
using UI.Module.Common;
using UI.Module.Common.Header;
using UI.Module.Tutorial;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RiderPowerupPackage : PackageBase {
	/// <summary>
	/// AlignModules has no case for None or End, so entering them moves no panel. None is the
	/// starting value of both state fields.
	/// </summary>
	public enum eState
	{
		None,
		SelectBase,
		CheckPowerUp,
		SelectMaterial,
		End
	}

	[SerializeField]
	protected EnhanceUnitSelectModule baseSelect;

	[SerializeField]
	protected RiderStatusParameterDiffMenuModule baseStatus;

	[SerializeField]
	protected MaterialStockMenuModule materialStock;

	[SerializeField]
	protected EnhanceMaterialUnitSelectModule materialSelect;

	[SerializeField]
	protected RiderStatusMenuModule materialStatus;
    /// <summary>
    /// Set on the first activation of materialSelect in RestartModule, so UpdateList builds that
    /// list only once.
    /// </summary>
    private bool isFirstCreateMaterialSelectList;

	/// <summary>
	/// Shared with baseSelect and materialSelect through InitializeEnhance. It holds the base and
	/// the materials that the request and the confirm popup read.
	/// </summary>
	protected Enhance enhance = new Enhance();

	/// <summary>
	/// The Pos values are resting spots. Each Slide value is passed to SildeModule with hiding on,
	/// so a panel moved there ends up hidden.
	/// </summary>
	private const float BaseSelectPos = -266f;

	private const float SlideBaseSelectL = -1000f;

	/// <summary>
	/// baseStatus rests at Pos1 in SelectBase and at Pos2 in CheckPowerUp.
	/// </summary>
	private const float BaseStatusPos1 = 222f;

	private const float BaseStatusPos2 = -211f;

	private const float BaseStatusSlideL = -1484f;

	private const float MaterialStockPos = 273f;

	private const float MaterialStockSlideR = 1000f;

	private const float MaterialStockSlideL = -1000f;

	private const float MaterialSelectPos = -260f;

	private const float MaterkalSelectSlideR = 1000f;

	private const float MaterialStatusPos = 222f;

	private const float MaterialStatusSlideR = 1482f;

	/// <summary>
	/// oldState keeps the previous step so AlignModules slides out only the panels that step had
	/// shown.
	/// </summary>
	private RiderPowerupPackage.eState nowState;

	private RiderPowerupPackage.eState oldState;

	protected UnitEnhanceConfirmPopup enhanceConfirmPopup;

	private ConfirmPopup confirmPopup;

	/// <summary>
	/// Raised for each animated slide and lowered in OnCompleteAnimation. While it is above zero,
	/// SetState ignores requests.
	/// </summary>
	protected int animeQueue;

	protected List<UnitMaterial> tutorialMaterials;

	/// <summary>
	/// A rider passed under Unit becomes the base only if it is non-null, can still be enhanced and
	/// is found in the user's rider list. Otherwise the screen starts with no base.
	/// </summary>
	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		if (sceneParams.ContainsKey("Unit"))
		{
			UserRider userRider = (UserRider)sceneParams["Unit"];
			if (userRider != null && userRider.CanEnhance() && UserData.Unit.List.Any((UserRider m) => m == userRider))
			{
				this.enhance.SetBase(userRider);
			}
		}
		yield return base.StartCoroutine(this.OnCreate());
		yield break;
	}

	public override IEnumerator OnCreate()
	{
		Singleton<SceneManager>.Instance.SetHeaderMenuButton(Singleton<LocaleTextManager>.Instance.GetText("HEADER_BUTTON_RIDER"), new UnityAction(this.OnReturnButton));
		Singleton<SceneManager>.Instance.ChangeFormHeaderMenu(HeaderMenuModule.FormType.Minimum);
		if (!this.baseSelect.IsInitialize)
		{
			this.baseSelect.InitializeEnhance(this.enhance);
			this.baseSelect.UpdateView();
		}
		this.baseSelect.OnClickIconCallback = new UnityAction<UnitMaterial, bool>(this.OnIconBaseButton);
		this.baseSelect.OnClickSelectCallback = new UnityAction(this.OnIconBaseConfirmButton);
		if (!this.baseStatus.IsInitialize)
		{
			this.baseStatus.Initialize();
		}
		this.baseStatus.ChangeButtonCallback = new UnityAction(this.OnReturnSelectBaseButton);
		this.baseStatus.UpdateProtectCallback = new UnityAction(this.UpdateProtect);
		this.baseStatus.SetButtonType(RiderStatusMenuModule.ButtonType.None);
		this.baseStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("POWERUP_BASE"));
		this.baseStatus.SetEmpty(string.Empty);
		this.materialStock.Initialize();
		this.materialStock.OnClickIconCallback = new UnityAction(this.OnClickStockIcon);
		this.materialStock.OnClickEnhanceButtonCallback = new UnityAction(this.OnPowerupButton);
		this.materialSelect.InitializeEnhance(this.enhance);
		this.materialSelect.UpdateView();
		this.materialSelect.OnClickIconCallback = new UnityAction<UnitMaterial, bool>(this.OnClickMaterialIcon);
		this.materialSelect.OnClickSelectCallback = new UnityAction(this.OnClickMaterialSelectButton);
		// Tapping a material before selecting it shows the rank-up notice.
		this.materialSelect.GetList().onPreSelectNode = new Action<UnitMaterial>(this.OnClickPreMaterialIcon);
		this.materialStatus.Initialize();
		this.materialStatus.SetUserRiderPopupProtectEnable(false);
		this.materialStatus.SetDefaultEmptyString(Singleton<LocaleTextManager>.Instance.GetText("POWERUP_MATERIAL"));

		// Only the base panels stay visible until a step slides the material panels in.
		this.materialStock.gameObject.SetActive(false);
		this.materialSelect.gameObject.SetActive(false);
		this.materialStatus.gameObject.SetActive(false);
		// A preset base jumps straight to CheckPowerUp without tweens, which is why InAnimation
		// skips its SelectBase slide.
		if (this.enhance.HasBase())
		{
			this.baseStatus.SetButtonType(RiderStatusMenuModule.ButtonType.Change);
			this.SetState(RiderPowerupPackage.eState.CheckPowerUp, false);
			yield return new WaitForEndOfFrame();
		}
		yield return base.StartCoroutine(base.OnCreate());
		if (!this.enhance.HasBase())
		{
			base.StartCoroutine(this.TryPlayFuncTutorialNavigation());
		}
		yield break;
	}

	/// <summary>
	/// baseSelect is destroyed unconditionally and the other panels only if initialized. The cached
	/// popups are destroyed and their fields cleared.
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();
		this.baseSelect.Destroy();
		if (this.baseStatus.IsInitialize)
		{
			this.baseStatus.Destroy();
		}
		if (this.materialStock.IsInitialize)
		{
			this.materialStock.Destroy();
		}
		if (this.materialSelect.IsInitialize)
		{
			this.materialSelect.Destroy();
		}
		if (this.materialStatus.IsInitialize)
		{
			this.materialStatus.Destroy();
		}
		if (this.enhanceConfirmPopup != null)
		{
			UnityEngine.Object.Destroy(this.enhanceConfirmPopup.gameObject);
			this.enhanceConfirmPopup = null;
		}
		if (this.confirmPopup != null)
		{
			UnityEngine.Object.Destroy(this.confirmPopup.gameObject);
			this.confirmPopup = null;
		}
	}

	public override IEnumerator InAnimation()
	{
		if (this.enhance.HasBase())
		{
			yield break;
		}
		this.SetState(RiderPowerupPackage.eState.SelectBase, true);
		yield return base.StartCoroutine(base.InAnimation());
		yield break;
	}

	/// <summary>
	/// A request for the current step is dropped, and so is any request made while a tween runs; it
	/// is not queued. Example: SelectBase to CheckPowerUp starts three tweens (baseSelect out,
	/// baseStatus and materialStock in), so animeQueue becomes 3 and SetState does nothing until
	/// all three finish.
	/// </summary>
	private void SetState(RiderPowerupPackage.eState state, bool isAnimation = true)
	{
		if (this.nowState == state)
		{
			return;
		}
		if (this.IsInAnimation())
		{
			return;
		}
		this.oldState = this.nowState;
		this.nowState = state;
		this.AlignModules(isAnimation);
	}

	/// <summary>
	/// The previous step decides which panels leave. Going back from CheckPowerUp hides
	/// materialStock, and going back from SelectMaterial hides both material panels. Views refresh
	/// at once, while outgoing panels are still active.
	/// </summary>
	private void AlignModules(bool isAnimation = true)
	{
		switch (this.nowState)
		{
		case RiderPowerupPackage.eState.SelectBase:
			this.SildeModule(this.baseSelect.gameObject, BaseSelectPos, false, isAnimation);
			this.SildeModule(this.baseStatus.gameObject, BaseStatusPos1, false, isAnimation);
			if (this.oldState == RiderPowerupPackage.eState.CheckPowerUp)
			{
				this.SildeModule(this.materialStock.gameObject, MaterialStockSlideR, true, isAnimation);
			}
			break;
		case RiderPowerupPackage.eState.CheckPowerUp:
			this.SildeModule(this.baseSelect.gameObject, SlideBaseSelectL, true, isAnimation);
			this.SildeModule(this.baseStatus.gameObject, BaseStatusPos2, false, isAnimation);
			this.SildeModule(this.materialStock.gameObject, MaterialStockPos, false, isAnimation);
			if (this.oldState == RiderPowerupPackage.eState.SelectMaterial)
			{
				this.SildeModule(this.materialSelect.gameObject, MaterkalSelectSlideR, true, isAnimation);
				this.SildeModule(this.materialStatus.gameObject, MaterialStatusSlideR, true, isAnimation);
			}
			break;
		case RiderPowerupPackage.eState.SelectMaterial:
			this.SildeModule(this.baseStatus.gameObject, BaseStatusSlideL, true, isAnimation);
			this.SildeModule(this.materialStock.gameObject, MaterialStockSlideL, true, isAnimation);
			this.SildeModule(this.materialSelect.gameObject, MaterialSelectPos, false, isAnimation);
			this.SildeModule(this.materialStatus.gameObject, MaterialStatusPos, false, isAnimation);
			break;
		}
		this.UpdateModuleViews();
	}

	/// <summary>
	/// A hidden panel that should end hidden is placed instantly, so no tween is counted for it. An
	/// animated move activates the target and counts one tween. An instant move hides or
	/// reactivates the panel and sets only localPosition.x.
	/// </summary>
	protected void SildeModule(GameObject target, float x, bool oncompleteHide, bool isAnimation = true)
	{
		if (!target.activeSelf && oncompleteHide)
		{
			isAnimation = false;
		}
		if (isAnimation)
		{
			this.animeQueue++;
			this.RestartModule(target);
			Hashtable value = new Hashtable
			{
				{
					"oncompleteHide",
					oncompleteHide
				},
				{
					"target",
					target
				}
			};
			// The completion callback is sent by name to this GameObject, so OnCompleteAnimation
			// must keep its name and Hashtable parameter.
			iTween.MoveTo(target, iTween.Hash(new object[]
			{
				"x",
				x,
				"time",
				0.3f,
				"easetype",
				iTween.EaseType.easeOutQuad,
				"isAnchors",
				true,
				"oncomplete",
				"OnCompleteAnimation",
				"oncompletetarget",
				base.gameObject,
				"oncompleteparams",
				value
			}));
		}
		else
		{
			if (oncompleteHide)
			{
				target.SetActive(false);
			}
			else
			{
				this.RestartModule(target);
			}
			target.transform.localPosition = new Vector3(x, target.transform.localPosition.y, target.transform.localPosition.z);
		}
	}

	protected void OnCompleteAnimation(Hashtable oncompleteHideHash)
	{
		// Clamped so an extra callback cannot drive the count below zero.
		this.animeQueue = Mathf.Max(0, this.animeQueue - 1);
		bool flag = (bool)oncompleteHideHash["oncompleteHide"];
		GameObject gameObject = oncompleteHideHash["target"] as GameObject;
		if (flag && gameObject != null)
		{
			gameObject.SetActive(false);
		}
	}

	protected bool IsInAnimation()
	{
		return this.animeQueue > 0;
	}

	/// <summary>
	/// Refreshes only active panels. baseStatus also gets the current step.
	/// </summary>
	protected void UpdateModuleViews()
	{
		if (this.baseSelect.gameObject.activeSelf)
		{
			this.baseSelect.List.RefreshList();
		}
		if (this.baseStatus.gameObject.activeSelf)
		{
			this.baseStatus.UpdateView(this.enhance, this.nowState);
		}
		if (this.materialStock.gameObject.activeSelf)
		{
			this.materialStock.UpdateList(this.enhance);
		}
		if (this.materialSelect.gameObject.activeSelf)
		{
			this.materialSelect.List.RefreshList();
		}
		if (this.materialStatus.gameObject.activeSelf)
		{
			this.materialStatus.SetEmpty(string.Empty);
		}
	}

	/// <summary>
	/// Already active panels are left alone. A hidden panel is activated and its list restarted.
	/// </summary>
	protected void RestartModule(GameObject target)
	{
		if (target != null && !target.activeSelf)
		{
			target.SetActive(true);
			if (target == this.baseSelect.gameObject)
			{
				this.baseSelect.List.Restart();
			}
			else if (target == this.materialSelect.gameObject)
			{
                if (!isFirstCreateMaterialSelectList)
                {
                    this.materialSelect.UpdateList();
                    isFirstCreateMaterialSelectList = true;
                }
				this.materialSelect.List.Restart();
			}
		}
	}

	private void OnReturnButton()
	{
		Singleton<SoundManager>.Instance.PlaySE(SeId.CancelOrBack);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Rider, true, UI.TransitionEffect.EffectType.Wipe);
	}

	/// <summary>
	/// Works only in SelectBase. The model is cleared first, so deselecting leaves no base.
	/// Selecting a unit also clears the materials picked for an earlier base.
	/// </summary>
	private void OnIconBaseButton(UnitMaterial um, bool isSelected)
	{
		if (this.nowState != RiderPowerupPackage.eState.SelectBase)
		{
			return;
		}
		this.enhance.Clear();
		if (um.IsUnit && isSelected)
		{
			this.enhance.SetBase(um.unit);
			this.materialSelect.Clear();
		}
		this.UpdateModuleViews();
	}

	/// <summary>
	/// With no base nothing happens. A base that cannot be enhanced gets the all-max popup instead
	/// of the step change.
	/// </summary>
	private void OnIconBaseConfirmButton()
	{
		if (this.enhance.HasBase())
		{
			if (!this.enhance.GetBase().CanEnhance())
			{
				this.ShowAllMaxPopup(CanvasLabel.ForeFront);
				return;
			}
			this.SetState(RiderPowerupPackage.eState.CheckPowerUp, true);
			this.baseStatus.SetButtonType(RiderStatusMenuModule.ButtonType.Change);
		}
	}

	protected void OnReturnSelectBaseButton()
	{
		this.SetState(RiderPowerupPackage.eState.SelectBase, true);
	}

	protected void UpdateProtect()
	{
		this.baseSelect.List.RefreshList();
	}

	protected void OnClickStockIcon()
	{
		if (!this.enhance.HasBase())
		{
			return;
		}
		this.SetState(RiderPowerupPackage.eState.SelectMaterial, true);
	}

	/// <summary>
	/// The checks run in order: the model must be ready and affordable, the popup must not already
	/// be showing, and a material that would not count for rank-up triggers a warning first. The OK
	/// button on that warning opens the confirm popup.
	/// </summary>
	protected void OnPowerupButton()
	{
		if (!this.enhance.IsReady() || !UserData.OwnUser.HasEnoughCash(this.enhance.CalcCash()))
		{
			return;
		}
		if (this.enhanceConfirmPopup != null && this.enhanceConfirmPopup.IsShow)
		{
			return;
		}
		if (this.enhance.HasNotEffectiveRankupUnit())
		{
			this.ShowNotEffectiveRankupUnitPopup();
			return;
		}
		this.ShowEnhanceConfirmPopup();
	}

	protected void ShowEnhanceConfirmPopup()
	{
		if (this.enhanceConfirmPopup == null)
		{
			// Created once and then reused; its view is refreshed from the model on every show.
			this.enhanceConfirmPopup = (ModuleFactory.CreateModule<UnitEnhanceConfirmPopup>());
			this.enhanceConfirmPopup.EnhanceButtonCallBack = new UnityAction(this.OnEnhanceConfirmOkButton);
			this.enhanceConfirmPopup.HideFinishCallBack = null;
		}
		this.enhanceConfirmPopup.UpdateView(this.enhance);
		Singleton<SceneManager>.Instance.AddPopup(this.enhanceConfirmPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_CONFIRM_POPUP_TITLE"), null, CanvasLabel.ForeFront, null);
	}

	private void ShowAllMaxPopup(CanvasLabel label = CanvasLabel.ForeFront)
	{
		this.ShowConfirmPopup("UNIT_ENHANCE_ALL_MAX_POPUP_TITLE", "UNIT_ENHANCE_ALL_MAX_POPUP_NOTE", label, null, null);
	}

	private void ShowLevelMaxPopup(CanvasLabel label = CanvasLabel.ForeFront)
	{
		this.ShowConfirmPopup("UNIT_ENHANCE_LEVEL_MAX_POPUP_TITLE", "UNIT_ENHANCE_LEVEL_MAX_POPUP_NOTE", label, null, null);
	}

	private void ShowNotEffectiveRankupUnitPopup()
	{
		Hashtable addParams = new Hashtable
		{
			{
				ConfirmPopup.keys.CloseDisp,
				true
			}
		};
		// The confirm popup opens only when the warning closes with OK.
		this.ShowConfirmPopup("CONFIRM", "UNIT_ENHANCE_RANKUP_INVALID_POPUP_NOTE", CanvasLabel.ForeFront, delegate(PopupBase p)
		{
			ConfirmPopup confirmPopup = p as ConfirmPopup;
			if (confirmPopup.IsOk())
			{
				this.ShowEnhanceConfirmPopup();
			}
		}, addParams);
	}

	private void ShowConfirmPopup(string titleKey, string textKey, CanvasLabel label = CanvasLabel.ForeFront, Action<PopupBase> onClose = null, Hashtable addParams = null)
	{
		this.ShowConfirmPopupTextNote(titleKey, Singleton<LocaleTextManager>.Instance.GetText(textKey), label, onClose, addParams);
	}

	/// <summary>
	/// One ConfirmPopup serves every message. Each addParams entry replaces a preset value with the
	/// same key or is added as a new one, since Hashtable.Add throws on an existing key.
	/// </summary>
	private void ShowConfirmPopupTextNote(string titleKey, string textNote, CanvasLabel label = CanvasLabel.ForeFront, Action<PopupBase> onClose = null, Hashtable addParams = null)
	{
		if (this.confirmPopup == null)
		{
			this.confirmPopup = (ModuleFactory.CreateModule<ConfirmPopup>());
		}
		Hashtable hashtable = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
		hashtable.Add(ConfirmPopup.keys.Note, textNote);
		if (addParams != null)
		{
			foreach (object obj in addParams)
			{
				DictionaryEntry dictionaryEntry = (DictionaryEntry)obj;
				if (hashtable.ContainsKey(dictionaryEntry.Key))
				{
					hashtable[dictionaryEntry.Key] = dictionaryEntry.Value;
				}
				else
				{
					hashtable.Add(dictionaryEntry.Key, dictionaryEntry.Value);
				}
			}
		}
		Singleton<SceneManager>.Instance.AddPopup(this.confirmPopup, Singleton<LocaleTextManager>.Instance.GetText(titleKey), onClose, label, hashtable);
	}

	protected void OnClickPreMaterialIcon(UnitMaterial mat)
	{
		this.OnRarityConfirm(mat);
	}

	/// <summary>
	/// A unit shows its status, and an item shows its status with no button. Deselecting empties
	/// the panel.
	/// </summary>
	protected void OnClickMaterialIcon(UnitMaterial mat, bool isSelect)
	{
		if (isSelect)
		{
			if (mat.IsUnit)
			{
				this.materialStatus.SetUnit(mat.unit, true);
				this.materialStatus.ShowStatus(mat.unit);
			}
			else if (mat.IsItem)
			{
				this.materialStatus.SetButtonType(RiderStatusMenuModule.ButtonType.None);
				this.materialStatus.ShowStatus(mat.item.Item);
			}
		}
		else
		{
			this.materialStatus.SetButtonType(RiderStatusMenuModule.ButtonType.None);
			this.materialStatus.SetEmpty(string.Empty);
		}
	}

	/// <summary>
	/// Selected materials are written to the model only here, when leaving SelectMaterial.
	/// </summary>
	protected void OnClickMaterialSelectButton()
	{
		if (this.nowState != RiderPowerupPackage.eState.SelectMaterial)
		{
			return;
		}
		this.enhance.SetMaterials(UnitMaterial.ConvertListToConsumeMaterial(this.materialSelect.GetSelectList()));
		this.SetState(RiderPowerupPackage.eState.CheckPowerUp, true);
	}

	private void OnEnhanceConfirmOkButton()
	{
		base.StartCoroutine(this.EnhanceExecuteAndShowAnimation());
	}

	/// <summary>
	/// The request finishes before ShowEnhanceAnimation runs. That method changes scene only if the
	/// model was updated, so a failed request keeps the user here.
	/// </summary>
	private IEnumerator EnhanceExecuteAndShowAnimation()
	{
		yield return base.StartCoroutine(this.EnhanceExecute());
		this.ShowEnhanceAnimation();
		yield break;
	}

	private IEnumerator EnhanceExecute()
	{
		UnitService service = new UnitService();
		yield return base.StartCoroutine(service.RequestEnhance(this.enhance));
		// A null or error response leaves the model unchanged.
		if (service.ResponseEnhance == null || service.ResponseEnhance.IsError)
		{
			yield break;
		}
		this.enhance.Enhanced(service.ResponseEnhance);
		UserData.Deck.TakeConsistencyOfAllDeckBGM();
		yield break;
	}

	private void ShowEnhanceAnimation()
	{
		if (!this.enhance.IsUpdated())
		{
			return;
		}
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderPowerupPlay, true, UI.TransitionEffect.EffectType.None, this.enhance.GetAnimationParams(), false);
	}

	public override void OnFinishOutAnimation()
	{
		// Releases the overlay collider that the tutorial turns on.
		Singleton<SceneManager>.Instance.SetOverlayCollider(false);
	}

	public void OnRarityConfirm(UnitMaterial mat)
	{
		// Reads the name from the material's item.
		string textNote = string.Format(Singleton<LocaleTextManager>.Instance.GetText("UNIT_RANKUP_NOTICE"), mat.item.Item.name);
		this.ShowConfirmPopupTextNote("CONFIRM", textNote, CanvasLabel.ForeFront, null, null);
	}

	/// <summary>
	/// Runs only if the navigation can play and at least one rider can be enhanced. Its steps
	/// arrive through OnNavigationSystemCallback, which is removed when navigation ends. The play
	/// scene then opens if the enhance step updated the model.
	/// </summary>
	private IEnumerator TryPlayFuncTutorialNavigation()
	{
		if (!TutorialManager.Instance.CanPlayNavigation(TutorialManager.NavigationId.FuncUnitEnhance))
		{
			yield break;
		}
		if (!UserData.Unit.List.Any((UserRider m) => m.CanEnhance()))
		{
			yield break;
		}
		Singleton<SceneManager>.Instance.SetOverlayCollider(true);
		this.baseSelect.InitTutorial(null);
		this.enhance.SetTutorial(true);
		TutorialManager.Instance.onNavigationCallback = new Func<string, IEnumerator>(this.OnNavigationSystemCallback);
		yield return base.StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.FuncUnitEnhance, false));
		TutorialManager.Instance.onNavigationCallback = null;
		this.ShowEnhanceAnimation();
		yield break;
	}

	/// <summary>
	/// Each key maps to one step. An enhance key sends the request without the animation, which
	/// TryPlayFuncTutorialNavigation shows later. A null or unknown key does nothing.
	/// </summary>
	private IEnumerator OnNavigationSystemCallback(string key)
	{
		if (key != null)
		{
			if (!(key == "waitSelectBase"))
			{
				if (!(key == "toSelect"))
				{
					if (!(key == "autoSelect"))
					{
						if (!(key == "toConfirm"))
						{
							if (!(key == "showEnhanceConfirmPopup"))
							{
								if (key == "enhance")
								{
									yield return base.StartCoroutine(this.EnhanceExecute());
								}
							}
							else
							{
								this.ShowEnhanceConfirmPopup();
							}
						}
						else
						{
							this.OnClickMaterialSelectButton();
						}
					}
					else
					{
						this.materialSelect.TutorialAutoSelect(this.tutorialMaterials);
					}
				}
				else
				{
					yield return base.StartCoroutine(this.FuncTutorialToSelect());
				}
			}
			else
			{
				yield return base.StartCoroutine(this.FuncTutorialWaitSelectBase());
			}
		}
		yield break;
	}

	/// <summary>
	/// The overlay collider is off and three navigation colliders are added while the user picks a
	/// base. A temporary select callback checks IsAllMax before IsMaxLevel and shows those popups
	/// on the Navigation canvas. It sets the flag only for a base that can be enhanced. The normal
	/// callback is then restored and OnIconBaseConfirmButton advances.
	/// </summary>
	protected IEnumerator FuncTutorialWaitSelectBase()
	{
		TutorialNavigation navi = TutorialManager.Instance.GetNavi();
		navi.AddCollider(new Vector2(1300f, 170f), new Vector2(0f, 336f));
		navi.AddCollider(new Vector2(1300f, 150f), new Vector2(0f, -338f));
		navi.AddCollider(new Vector2(700f, 550f), new Vector2(298f, -7f));
		Singleton<SceneManager>.Instance.SetOverlayCollider(false);
		navi.SwitchColliders(false, false, false);
		bool baseSelected = false;
		this.baseSelect.OnClickSelectCallback = delegate()
		{
			if (this.enhance.HasBase() && this.enhance.GetBase().IsAllMax())
			{
				this.ShowAllMaxPopup(CanvasLabel.Navigation);
			}
			else if (this.enhance.HasBase() && this.enhance.GetBase().IsMaxLevel())
			{
				this.ShowLevelMaxPopup(CanvasLabel.Navigation);
			}
			else if (this.enhance.HasBase() && this.enhance.GetBase().CanEnhance())
			{
				baseSelected = true;
			}
		};
		yield return new WaitUntil(() => baseSelected);
		Singleton<SceneManager>.Instance.SetOverlayCollider(true);
		navi.SwitchColliders(true, true, true);
		this.baseSelect.OnClickSelectCallback = new UnityAction(this.OnIconBaseConfirmButton);
		navi.ClearAddedColliders();
		this.OnIconBaseConfirmButton();
		yield break;
	}

	/// <summary>
	/// Every entry wraps the same UserItem. The count comes from a constant that falls back to 0,
	/// which gives an empty list. materialSelect is activated first so its one-time UpdateList runs
	/// before the items are added.
	/// </summary>
	protected IEnumerator FuncTutorialToSelect()
	{
		UserItem uItem = new UserItem();
		uItem.item_id = App.Data.Constant.GetIntValue("tutorial_enhance_item_id", 0);
		this.tutorialMaterials = new List<UnitMaterial>();
		for (int i = 0; i < App.Data.Constant.GetIntValue("tutorial_enhance_item_num", 0); i++)
		{
			this.tutorialMaterials.Add(UnitMaterial.Create(uItem));
		}
		this.RestartModule(this.materialSelect.gameObject);
		this.materialSelect.AddTutorialMaterials(this.tutorialMaterials);
		yield return new WaitForEndOfFrame();
		this.OnClickStockIcon();
		yield break;
	}
}
