using UnityEngine;
using App;

namespace UI.Parts.Common.Icon
{
	/// <summary>
	/// アイコンタイプ
	/// </summary>
	public enum IconType
	{
		/// <summary>
		/// Empty is 0, the default value.
		/// </summary>
		Empty,		// 空
		Add,		// 空
		Rider,		// ライダー
		Item,		// アイテム
		Emblem,		// エンブレム
		User,		// アバター(アイコン)画像
		Shop,		// ショップ
		Bgm,		// BGM
	}
}
