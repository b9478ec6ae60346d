/*
 * Renders an animated banner into a render texture from three parts: a SpriteStudio animation, a
 * background, and rider models swapped in by the animation. StartAnimation instantiates the
 * animation and background under their roots and moves them onto the RenderTexture layer. User
 * data events from the animation carry an index text that picks a rider prefab, which then slides
 * in with iTween. Release destroys these objects and should run before the next StartAnimation so
 * banners do not stack. The texture is created in Awake and released in OnDestroy.
 */
using UnityEngine;

namespace UI.Module.Gasha {
	public class PayGashaBannerRenderingModule : ModuleBase {
		[SerializeField]
		protected GameObject ssRootGo;
		[SerializeField]
		protected GameObject charModelRoot;
		[SerializeField]
		protected GameObject bgModelRoot;
		[SerializeField]
		protected RenderTextureUtil renderTexture;

		private GameObject[] riderModelArray;
		private GameObject riderModelGo;
		private GameObject bgObj;
		private Script_SpriteStudio_Root partsRoot;

		private const string RenderTextureLayerName = "RenderTexture";

		public RenderTexture BannerRenderTexture
		{
			get
			{
				return renderTexture.Texture;
			}
		}

		private int GetRenderTextureLayerIndex()
		{
			return LayerMask.NameToLayer(RenderTextureLayerName);
		}

		protected override void Awake()
		{
			renderTexture.Create();
		}

		private void OnDestroy()
		{
			renderTexture.Release();
		}

		public void StartAnimation(GameObject ss, GameObject[] riderModelArray, GameObject bg)
		{
			if (ss != null){
				var bannerSs = Instantiate(ss) as GameObject;
				partsRoot = bannerSs.GetComponent<Script_SpriteStudio_Root>();
				partsRoot.FunctionUserData += FunctionCallBackUserData;
				bannerSs.transform.SetParent(ssRootGo.transform, false);
				SetLayer(bannerSs, RenderTextureLayerName);
			}

			this.riderModelArray = riderModelArray;

			if (bg != null){
				bgObj = Instantiate(bg) as GameObject;
				bgObj.layer = GetRenderTextureLayerIndex();
				bgObj.transform.SetParent(bgModelRoot.transform, false);
				// The layer is applied to the whole bgModelRoot tree, which includes the new
				// background.
				SetLayer (bgModelRoot, RenderTextureLayerName);
			}
		}

		public void Release()
		{
			if (bgObj != null){
				Destroy(bgObj);
				bgObj = null;
			}

			if (partsRoot != null){
				partsRoot.AnimationStop();
				Destroy(partsRoot.gameObject);
				partsRoot = null;
			}

			if (riderModelGo != null){
				iTween.Stop(gameObject);
				Destroy(riderModelGo);
				riderModelGo = null;
			}

			riderModelArray = null;
		}

		/// <summary>
		/// Recursion gives every descendant the layer, since each object is culled by its own
		/// layer.
		/// </summary>
		private void SetLayer(GameObject go, string layerName)
		{
			go.layer = GetRenderTextureLayerIndex();
			foreach(Transform child in go.transform) {
				SetLayer(child.gameObject, layerName);
			}
		}

		private void SetRiderModel(GameObject riderModelPrefab)
		{
			if (riderModelPrefab == null) { return; }

			// Earlier riders are destroyed so only one model sits under the root.
			foreach(Transform child in charModelRoot.transform) {
				Destroy(child.gameObject);
			}

			riderModelGo = Instantiate(riderModelPrefab) as GameObject;
			riderModelGo.transform.SetParent(charModelRoot.transform, false);
			// The model starts at x -3, and iTween animates a value from -3 to 0 over 0.5 seconds,
			// calling RiderAnimeUpdate to move it.
			riderModelGo.transform.localPosition = new Vector3(-3, 0, 0);
			iTween.ValueTo(gameObject, iTween.Hash(
				"time", 0.5f,
				"from", -3f,
				"to", 0f,
				"easeType", iTween.EaseType.easeInCubic,
				"onupdate", "RiderAnimeUpdate"
			));
			SetLayer(riderModelGo, RenderTextureLayerName);

			var renderers = riderModelGo.GetComponentsInChildren<Renderer>();
			if (renderers.Length > 0){
				// Only the first renderer's material has its shader reassigned, using Shader.Find
				// with its current name.
				renderers[0].material.shader = Shader.Find(renderers[0].material.shader.name);
			}

		}

		private void RiderAnimeUpdate(float value)
		{
			if(riderModelGo != null){
				riderModelGo.transform.localPosition = new Vector3(value, 0, 0);
			}
		}

		private void FunctionCallBackUserData(Script_SpriteStudio_Root InstanceRoot, string PartsName, int PartsID, int AnimationNo, int FrameNoDecode, int FrameNoKeyData, Library_SpriteStudio.Data.AttributeUserData Data, bool FlagWayBack)
		{
			int num = 0;
			// The text must parse to an index inside the array; for example "2" with three prefabs
			// selects riderModelArray[2], and any other text is ignored.
			if (Data.IsText && int.TryParse(Data.Text, out num) && 0 <= num && num <= riderModelArray.Length - 1){
				SetRiderModel(riderModelArray[num]);
			}
		}

	}
}
