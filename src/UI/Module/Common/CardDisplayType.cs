/*
 * Card display types from Lv at 0; Max, at 5, counts the values before it.
 */
using UnityEngine;
using UI;
using UI.Parts.Common.Icon;

namespace UI.Module.Common
{
	// マルチプルカードの表示タイプ
	public enum CardDisplayType
	{
		Lv = 0,
		Hp,
		Speed,
		Atk,
		Attr,
		Max,
	}

}
