/*
 * Banner button that starts loading the box_gasha banner once the base setup has dimmed its image.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Module.Gasha
{
	public class BoxGashaBannerModule : GashaImageBannerModule
	{
		#region Public Method
		public BoxGashaBannerModule() : base(){}
		public override void Initialize()
		{
			base.Initialize();
			
			LoadBanner(GashaType.Box);
		}
		#endregion

	}
}
