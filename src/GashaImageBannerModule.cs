/*
 * Base for gasha banner buttons whose banner image is fetched from the web. Initialize dims the
 * image to grey. LoadBanner, which subclasses call, builds the URL from the banner root, a type
 * folder and "banner.png", and once the sprite arrives it shows it at full white.
 */
using UnityEngine;
using UnityEngine.UI;
public class GashaImageBannerModule : ButtonBase
{
	#region Public Variable
	public enum GashaType
	{
		Pay,
		Free,
		Box
	}
	
	public Image bannerImg;
	#endregion
	
	#region Public Method
	public GashaImageBannerModule() : base()
	{}
	
	public override void Initialize()
	{
		base.Initialize();

		bannerImg.color = new Color32(172, 172, 172, 255);
	}
	#endregion

	#region Protected Method
	/// <summary>
	/// Pay has no case of its own and yields string.Empty; Box, for example, gives "box_gasha" and
	/// so a URL ending in "box_gasha/banner.png".
	/// </summary>
	private string GetGashaTypeToStr(GashaType gashaType)
	{
		string resultStr = string.Empty;
		
		switch (gashaType)
		{
		case GashaType.Free:
			resultStr = "free_gasha";
			break;
		case GashaType.Box:
			resultStr = "box_gasha";
			break;
		default:
			break;
		}
		
		return resultStr;
	}
	
	protected void LoadBanner(GashaType gashaType)
	{
		string url = PathManager.Combine(PathManager.GetGashaBannerURL(), GetGashaTypeToStr(gashaType));
		url = PathManager.Combine(url, "banner.png");
		
		Singleton<NetManager>.Instance.GetSpriteFromWebOrCache(url, (Sprite sp) =>
		                                                       {
			bannerImg.sprite = sp;
			bannerImg.color = Color.white;
		});
	}
	#endregion
}
