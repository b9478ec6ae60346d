using UnityEngine;

namespace App
{
	/// <summary>
	/// Application内で使用する定数データの値を格納する
	/// </summary>
	/// <remarks>
	/// staticを使用しない値はこのパターンには含めない
	/// </remarks>
	/// 
	public struct FontSize
	{
		// ポップアップ文言
		public const int ErrorPopupNote = 28;
	}
}
