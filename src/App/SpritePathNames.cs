/*
 * Format strings for sprite paths inside atlases, filled in with string.Format.
 */
namespace App
{
	/// <summary>
	/// Atlas内のスプライトのパスを格納する
	/// </summary>
	public struct SpritePathNames
	{
		public const string ItemFormat		= "icon_{0}";
		/// <summary>
		/// Same pattern as ItemFormat, so the same argument gives the same sprite name in either
		/// atlas.
		/// </summary>
		public const string UserIconFormat  = "icon_{0}";
		public const string EmblemFormat	= "Emb_{0}";
		public const string DliverFormat	= "dlvr_{0}";
		/// <summary>
		/// D5 zero-pads to five digits: 42 becomes shop_00042.
		/// </summary>
		public const string ShopIconFormat	= "shop_{0:D5}";
		public const string BgmFormat		= "bgm_{0}";
		public const string StageImageFormat = "StageImage/StageImage{0}_CP";
		/// <summary>
		/// D2 zero-pads to two digits: 7 becomes 07.
		/// </summary>
		public const string SeriesLogoFormat = "{0:D2}";
		public const string AreaBannerFormat = "AreaBanner/{0}_CP";
		public const string FeatureAreaBanner = "Area/banner";
		public const string FeatureMypageBanner = "MyPage/banner";
		public const string FeatureStageImage = "Stage/image_CP";
		public const string FeatureRivalNone = "Stage/none_CP";
		/// <summary>
		/// Uses only {1} and {2}, so the first format argument is skipped: arguments (x, 3, 5) give
		/// Stage/3_5_CP.
		/// </summary>
		public const string FeatureRival = "Stage/{1}_{2}_CP";
		public const string FeaturePortalFormat = "Portal/{0}";
		public const string FeatureFloorImage = "Floor/{0}_{1}_CP";
	}
}
