/*
 * Holds atlas names as compile-time string constants, so callers name an atlas by constant instead
 * of a literal.
 */
namespace App
{
	/// <summary>
	/// Atlassの名前を格納する
	/// </summary>
	/// <remarks>
	/// staticを使用しない値はこのパターンには含めない
	/// </remarks>
	/// 
	public struct AtlasNames
	{
		// Global直下のアトラス
		public const string Global 		= "Global";
		/// <summary>
		/// Each value equals its member name, so lookups depend on the atlas carrying exactly that
		/// name.
		/// </summary>
		public const string Card		= "Card";
		public const string Item		= "Item";
		public const string ItemEvolve	= "ItemEvolve";
		public const string ItemEmblem	= "ItemEmblem";
		public const string ItemCard	= "ItemCard";
		public const string Emblem		= "Emblem";
		public const string ShopIcon	= "ShopIcon";
		public const string UserIcon	= "UserIcon";
		public const string Bgm			= "Bgm";
	}
}
