using UnityEngine;
using UI.Parts.Common.Icon;

namespace UI.Module.Gasha
{
	// ガシャキーアイコン設定タイプ
	public enum GashaKeyType
	{
		/// <summary>
		/// None is 0 and means no key is used.
		/// </summary>
		None = 0,		// 利用しない
		Bronze,			// ブロンズキー
		Silver,			// シルバーキー
		Gold,			// ゴールドキー
	}
}
