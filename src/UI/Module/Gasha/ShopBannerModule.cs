/*
 * Shop banner with a clickable overlay button. Initialize downloads "shop/banner.png" under the
 * gasha banner root straight into bannerImg through NetManager, without callbacks. Each
 * SetOnClickCallback call adds one more listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI.Module.Gasha
{
	public class ShopBannerModule : ModuleBase
	{
		public Image bannerImg;
		public Button overallButton;
		
		#region Public Method
		public ShopBannerModule() : base(){}
		public override void Initialize()
		{
			base.Initialize();
			
			LoadBanner();
		}
		#endregion

		protected void LoadBanner()
		{
			string url = PathManager.Combine(PathManager.GetGashaBannerURL(), "shop/banner.png");

			Singleton<NetManager>.Instance.DownloadImageFromS3(
				url, 
				this.bannerImg,
				null, 
				null
				);
		}
		public void SetOnClickCallback(UnityAction call)
		{
			overallButton.onClick.AddListener(call);
		}
	}
}
