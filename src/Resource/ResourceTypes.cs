/*
 * Resource enums with explicit values, each numbered consecutively from 0.
 */
namespace Resource
{
	// アクセス種別
	public enum AccessType
	{
		Public	= 0,
		Private	= 1,
	}

	// ダウンロード種別
	public enum DownloadType
	{
		Basic	= 0,
		Add		= 1,
		/// <summary>
		/// A zero-initialised DownloadType is Basic, since None is 2.
		/// </summary>
		None	= 2,
	}

	// 画像バンドル種別
	public enum ImageBundleType
	{
		Global		= 0,
		Dliver		= 1,
		QuestSelect	= 2,
		SeriesLogo	= 3,
		Feature		= 4,
	}

	// リソース種別
	public enum ResourceType
	{
		AssetBundle	= 0,
		Adx			= 1,
	}
}
