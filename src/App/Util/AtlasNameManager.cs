/*
 * Picks an atlas name from an item icon id by integer-dividing it by 1000000: 411 gives
 * ItemEvolve, 413 gives ItemEmblem, and any other quotient gives Item, so 100000005 yields 100 and
 * therefore Item.
 */
namespace App.Util
{
	public class AtlasNameManager
	{
		public AtlasNameManager ()
		{
		}

		// アイテムのアイコンのIDから識別数字を取り出すための除数
		private static long ConvertItemMask = 1000000;
		// 進化素材の識別数字 (例:アイテムのアイコンのID = 411000039 → 411)
		private static int ConvertItemEvolve = 411;
		// 紋章素材の識別数字 (例:アイテムのアイコンのID = 413000010 → 413)
		private static int ConvertItemEmblem = 413;
		/// <summary>
		/// アイテムアイコンのIDをもとにアトラス名を返す
		/// </summary>
		/// <param name="iconId">アイテムのアイコンのID</param>
		public static string ConvertItemIconAtlasName ( long iconId )
		{
			var id = (iconId / ConvertItemMask);
			var atlasName = "Item";

			if ( id == ConvertItemEvolve ) {
				atlasName = "ItemEvolve";
			}

			if ( id == ConvertItemEmblem ) {
				atlasName = "ItemEmblem";
			}

			return atlasName;
		}
	}
}
