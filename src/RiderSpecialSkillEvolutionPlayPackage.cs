/*
 * Plays the special-skill evolution direction. OnCreate reads the evolution from the scene params
 * under "Update" and takes the base model and card texture from the asset loader. OnStart turns
 * off the UI camera, instantiates the direction prefab and starts it; its end callback shows the
 * touch effect. The overall button passes the same scene params on to the result scene. OnFinish
 * destroys the instance and turns the UI camera back on.
 */
using System.Collections;
using App;
using App.View.Direction;
using UnityEngine;

public class RiderSpecialSkillEvolutionPlayPackage : PackageBase
{
	[SerializeField]
	public GameObject enhanceBranchPrefab;

	[SerializeField]
	private Texture2D baseCardTexture;

	[SerializeField]
	protected GameObject touchScreenEffect;

	private GameObject baseRiderModelObject;

	private GameObject enhanceBranchObject;

	private DliverEnhancedBranchPlayer enhanceBranchPlayer;

	protected App.Model.UnitUpdate.SpecialSkill.Evolution evolution;

	protected Hashtable evolutionParams;

	protected Texture2D baseUnitCardTex;

	public override bool AndroidBackKeyEnabled()
	{
		return false;
	}

	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		evolutionParams = sceneParams;
		if (sceneParams != null)
		{
			// The as cast leaves evolution null if the value has another type.
			evolution = (sceneParams["Update"] as App.Model.UnitUpdate.SpecialSkill.Evolution);
		}
		RiderSpecialSkillEvolutionPlayAssetLoader assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<RiderSpecialSkillEvolutionPlayAssetLoader>();
		RiderSpecialSkillEvolutionPlayLoadedAssets loadedAssets = assetLoader.GetLoadedAssets();
		baseRiderModelObject = loadedAssets.baseRiderModelObject;
		// The loaded texture replaces whatever was assigned in the inspector.
		baseCardTexture = loadedAssets.baseCardTexture;
		yield break;
	}

	public override void OnStart()
	{
		base.OnStart();
		Singleton<App.SoundManager>.Instance.PlayBGM("j_kakusei_MA", false);
		Singleton<SceneManager>.Instance.UiCamera.enabled = false;
		enhanceBranchObject = Object.Instantiate(enhanceBranchPrefab);
		enhanceBranchPlayer = enhanceBranchObject.GetComponentInChildren<DliverEnhancedBranchPlayer>();
		// The touch effect appears only after the player reports that its animation has ended.
		enhanceBranchPlayer.OnEndAnimation = ShowTouchScreen;
		enhanceBranchPlayer.Enhanced(baseRiderModelObject, baseCardTexture);
	}

	public override void OnFinish()
	{
		base.OnFinish();
		Object.Destroy(enhanceBranchObject);
		enhanceBranchObject = null;
		Singleton<SceneManager>.Instance.UiCamera.enabled = true;
	}

	private void ChagePowerwupResultScene()
	{
		// The params received in OnCreate are forwarded unchanged.
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderSpecialSkillEvolutionResult, true, UI.TransitionEffect.EffectType.None, evolutionParams);
	}

	public void OnClickOverallButton()
	{
		ChagePowerwupResultScene();
	}

	protected void ShowTouchScreen()
	{
		if (touchScreenEffect != null)
		{
			touchScreenEffect.SetActive(true);
		}
	}
}
