/*
 * Shows a rider's current special skill next to the result of a special-skill evolution and lets
 * the user settle it. OnCreate takes the Evolution from the scene parameters, fills the texts and
 * picks the buttons. If the rider had no evolution skill before, only OK is shown. Otherwise the
 * overwrite and invalid buttons are shown. Every button runs ExecuteDecide. It may send the choice
 * to the server before opening a confirm popup, and that popup's button moves to nextScene. The
 * shared evolution field links these steps.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using App.Model.UnitUpdate.SpecialSkill;
using App.Service;
using UI.Module.Common;
using UI.Module.Rider.SpecialSkillEvolution;

public class RiderSpecialSkillEvolutionResultPackage : PackageBase
{
	[SerializeField]
	private Text nowSkillNameText;

	[SerializeField]
	private Text nowSkillDescriptionText;

	[SerializeField]
	private Text nowEvolutionSkillText;

	[SerializeField]
	private Text newEvolutionSkillText;

	[SerializeField]
	private Text overwriteNotice;

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button overwriteButton;

	[SerializeField]
	private Button invalidButton;

	protected App.Model.UnitUpdate.SpecialSkill.Evolution evolution;

	protected SpecialSkillEvolutionConfirmPopup evolutionConfirmPopup;

	protected SceneLabel nextScene = SceneLabel.RiderSpecialSkillEvolution;

	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		// The "Update" entry must be an Evolution; a missing or differently typed value gives null
		// here, and the GetBase call below then throws.
		evolution = (sceneParams["Update"] as App.Model.UnitUpdate.SpecialSkill.Evolution);
		// Only the presence of the "Revert" key matters; its value is never read.
		if (sceneParams.ContainsKey("Revert"))
		{
			ConfirmPopup item = ModuleFactory.CreateModule<ConfirmPopup>();
			Hashtable preset = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
			preset.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("EVOLUTION_REVERT"));
			Singleton<SceneManager>.Instance.AddPopup(item, Singleton<LocaleTextManager>.Instance.GetText("EVOLUTION_RESULT"), null, preset);
		}
		UserRider userRider = evolution.GetBase();
		SpecialSkill specialSkill = userRider.GetSpecialSkill();
		if (specialSkill != null)
		{
			string text = specialSkill.name + " " + string.Format(Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL_LEVEL"), userRider.special_skill_level);
			nowSkillNameText.text = text;
			nowSkillDescriptionText.text = specialSkill.description;
		}
		specialSkill = userRider.GetSpecialSkillEvolution();
		nowEvolutionSkillText.text = ((specialSkill != null) ? ("+" + specialSkill.description) : "----");
		// With no existing evolution skill there is nothing to overwrite, so only OK stays
		// visible; otherwise OK is hidden and the user picks overwrite or invalid.
		if (specialSkill == null)
		{
			nowEvolutionSkillText.color = Color.gray;
			nowEvolutionSkillText.fontSize = 32;
			overwriteNotice.gameObject.SetActive(false);
			overwriteButton.gameObject.SetActive(false);
			invalidButton.gameObject.SetActive(false);
		}
		else
		{
			okButton.gameObject.SetActive(false);
		}
		UserRider userRider2 = evolution.GetUpdated();
		// The updated rider's candidate is preferred, falling back to its applied evolution; with
		// neither, the new text is left empty.
		specialSkill = userRider2.GetSpecialSkillEvolutionCandidate();
		if (specialSkill == null)
		{
			specialSkill = userRider2.GetSpecialSkillEvolution();
		}
		newEvolutionSkillText.text = ((specialSkill != null) ? ("+" + specialSkill.description) : string.Empty);
		yield break;
	}

	public void OnOk()
	{
		// OK and overwrite both send true; only OnInvalid sends false.
		StartCoroutine(ExecuteDecide(true));
	}

	public void OnOverWrite()
	{
		StartCoroutine(ExecuteDecide(true));
	}

	public void OnInvalid()
	{
		StartCoroutine(ExecuteDecide(false));
	}

	private IEnumerator ExecuteDecide(bool isOverwrite)
	{
		// The server call runs only when the base rider reports an evolution skill; otherwise the
		// popup opens at once with no request.
		if (evolution.GetBase().HasSpecialSkillEvolution())
		{
			SpecialSkillEvolutionService service = new SpecialSkillEvolutionService();
			yield return StartCoroutine(service.RequestDecideSpecialSkillEvolution(evolution, isOverwrite));
			// On a null or error response the coroutine stops before the popup, so the user stays
			// on this screen.
			if (service.ResponseSpecialSkillEvolutionDecide == null || service.ResponseSpecialSkillEvolutionDecide.IsError)
			{
				yield break;
			}
			// The response is applied to the evolution before the popup reads the stored rider.
			evolution.UpdatedDecide(service.ResponseSpecialSkillEvolutionDecide);
		}
		ShowEvolutionConfirmPopup();
	}

	protected void ShowEvolutionConfirmPopup()
	{
		// The popup is built once and reused on later decisions, so its callbacks are wired only
		// at creation.
		if (evolutionConfirmPopup == null)
		{
			evolutionConfirmPopup = (ModuleFactory.CreateModule<SpecialSkillEvolutionConfirmPopup>());
			evolutionConfirmPopup.EvolutionButtonCallBack = OnEvolutionOkButton;
			evolutionConfirmPopup.HideFinishCallBack = null;
		}
		UserRider result = null;
		// The popup shows the stored rider found by the base id; if the lookup fails, null is
		// passed on as is.
		UserData.Unit.TryGetById(evolution.GetBase().id, out result);
		evolutionConfirmPopup.UpdateView(result, SpecialSkillEvolutionConfirmPopup.DialogMode.Ok);
		Singleton<SceneManager>.Instance.AddPopup(evolutionConfirmPopup, Singleton<LocaleTextManager>.Instance.GetText("UNIT_ENHANCE_CONFIRM_POPUP_TITLE"), null, CanvasLabel.ForeFront, null);
	}

	private void OnEvolutionOkButton()
	{
		Hashtable hashtable = new Hashtable();
		App.Model.UserRider result;
		// The base is refreshed from stored data when found, otherwise the old base is kept,
		// before the evolution is handed on under "Evolved".
		if (UserData.Unit.TryGetById(evolution.GetBase().id, out result))
		{
			evolution.SetBase(result);
		}
		hashtable.Add("Evolved", evolution);
		Singleton<SceneManager>.Instance.NextScene(nextScene, true, UI.TransitionEffect.EffectType.None, hashtable, false);
	}
}
