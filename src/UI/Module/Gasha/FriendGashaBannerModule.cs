/*
 * Banner button that loads the banner for GashaType.Free, found in the free_gasha folder, after
 * the base setup.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Module.Gasha
{
	public class FriendGashaBannerModule : GashaImageBannerModule
	{
		#region Public Method
		public FriendGashaBannerModule() : base(){}
		public override void Initialize()
		{
			base.Initialize();

			LoadBanner(GashaType.Free);
		}
		#endregion
	}
}
