/*
 * Pay gasha banner shown through a RawImage that is fed by a separately instantiated rendering
 * prefab. Initialize instantiates the prefab and, if it carries a PayGashaBannerRenderingModule,
 * shows that module's BannerRenderTexture. StartAnimation forwards to the module, and Release,
 * also run from OnDestroy, destroys it. Before Initialize, both calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Module.Gasha
{
	public class PayGashaBannerModule : ButtonBase
	{
		#region Serialized Variable

		[SerializeField]
		protected GameObject PayGashaBannerRenderingModulePrefab;

		[SerializeField]
		protected RawImage mainContentsRawImage;

		#endregion

		private PayGashaBannerRenderingModule renderingModule;

		#region Public Method
		public PayGashaBannerModule() : base(){}
		
		public override void Initialize()
		{
			base.Initialize();

			var prefab = GameObject.Instantiate(PayGashaBannerRenderingModulePrefab);

			renderingModule = prefab.GetComponent<PayGashaBannerRenderingModule>();

			if(renderingModule != null)
			{
				this.mainContentsRawImage.texture = renderingModule.BannerRenderTexture;
			}
		}
		
		public void Release()
		{
			if(renderingModule != null)
			{
				GameObject.Destroy(renderingModule.gameObject);
			}
		}

		public void StartAnimation(GameObject ss, GameObject[] riderModelArray, GameObject bg)
		{
			if(renderingModule != null)
			{
				renderingModule.StartAnimation(ss, riderModelArray, bg);
			}
		}

		private void OnDestroy()
		{
			this.Release();
		}
		#endregion
	}
}
