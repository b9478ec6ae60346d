using UnityEngine;
using UI;

namespace UI.Module.Common
{
	/// <summary>
	/// ComboUp表示種類（文字画像）
	/// </summary>
	public enum ComboDisplayType
	{
		/// <summary>
		/// None hides the display entirely.
		/// </summary>
		Active = 0,		// アクティブな状態
		Inactive = 1,	// 非アクティブな状態
		None = 2,		// 非表示
	}

}
