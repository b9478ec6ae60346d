/*
 * Plays the dliver enhance animation. OnCreate keeps the scene parameters and takes the rider
 * model and card texture preloaded by the asset loader, and that texture replaces the serialized
 * one. OnStart turns off the UI camera, instantiates the branch prefab and starts the animation
 * with that model and texture; when the animation ends, the touch-screen effect appears.
 * OnClickOverallButton moves to the result scene with the same parameters, and OnFinish destroys
 * the prefab instance and turns the UI camera back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.Module.Rider;
using UI.Module.Rider.Common;
using App.View.Direction;

public class RiderDliverEnhancePlayPackage : PackageBase
{
	[SerializeField] public GameObject enhanceBranchPrefab;
	[SerializeField] private Texture2D baseCardTexture = null;
	[SerializeField] private List<Color> itemColors = null;
	[SerializeField] protected GameObject touchScreenEffect;

	private GameObject baseRiderModelObject = null;
	private GameObject enhanceBranchObject = null;
	private DliverEnhancedBranchPlayer enhanceBranchPlayer = null;

	protected App.Model.UnitUpdate.Dliver.Enhance enhance = null;
	protected System.Collections.Hashtable enhanceParams = null;
	protected Texture2D baseUnitCardTex = null;

	/// <summary>
	/// The Android back key is disabled, so this scene is left only through the overall button.
	/// </summary>
	public override bool AndroidBackKeyEnabled() { return false; }

	/// <summary>
	/// シーン管理のコントローラから呼ばれる、シーン作成時の初期化処理.
	/// </summary>
	/// <param name="sceneParams">Create時のパラメータ.</param>
	/// <returns>The create.</returns>
	public override IEnumerator OnCreate(System.Collections.Hashtable sceneParams)
	{
		this.enhanceParams = sceneParams;
		if (sceneParams != null) {
			this.enhance = sceneParams["Update"] as App.Model.UnitUpdate.Dliver.Enhance;
		}

		App.RiderDliverEnhancePlayAssetLoader assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<App.RiderDliverEnhancePlayAssetLoader>();
		App.RiderDliverEnhancePlayLoadedAssets loaded = assetLoader.GetLoadedAssets();
		this.baseRiderModelObject = loaded.baseRiderModelObject;
		this.baseCardTexture = loaded.baseCardTexture;

		yield break;
	}

	/// <summary>
	/// シーン管理のコントローラから呼ばれる、シーン開始時の処理.
	/// OnCreateと違い、遷移アニメーション後に実行される場合もあります.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();

		//サウンドを再生
		Singleton<App.SoundManager>.Instance.PlayBGM("j_kakusei_MA", false);

		//2Dカメラの描画を無効
		Singleton<SceneManager>.Instance.UiCamera.enabled = false;

		this.enhanceBranchObject = Object.Instantiate(this.enhanceBranchPrefab);
		this.enhanceBranchPlayer = this.enhanceBranchObject.GetComponentInChildren<DliverEnhancedBranchPlayer>();
		// ShowTouchScreen is registered before Enhanced is called, so the end-of-animation
		// callback is already in place when playback starts.
		this.enhanceBranchPlayer.OnEndAnimation = this.ShowTouchScreen;
		this.enhanceBranchPlayer.Enhanced(this.baseRiderModelObject, this.baseCardTexture);

	}

	/// <summary>
	/// シーン管理のコントローラから呼ばれる、シーン終了時の処理.
	/// </summary>
	public override void OnFinish()
	{
		base.OnFinish();

		Object.Destroy(this.enhanceBranchObject);
		this.enhanceBranchObject = null;

		//2Dカメラの描画を有効
		Singleton<SceneManager>.Instance.UiCamera.enabled = true;
	}

	private void ChagePowerwupResultScene()
	{
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderDliverEnhanceResult, true, UI.TransitionEffect.EffectType.None, enhanceParams, false);
	}

	/// <summary>
	/// 全体表示ボタンイベント用コールバック.
	/// </summary>
	public void OnClickOverallButton()
	{
		ChagePowerwupResultScene();
	}
	protected void ShowTouchScreen()
	{
		if(touchScreenEffect != null) touchScreenEffect.SetActive(true);
	}
}
