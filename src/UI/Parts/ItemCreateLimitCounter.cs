using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
	/// <summary>
	/// 作成制限などを表示するカウンター.
	/// </summary>
	public class ItemCreateLimitCounter : MonoBehaviour
	{
		/// <summary>
		/// 表示するText.
		/// </summary>
		[SerializeField]
		protected Text text;

		/// <summary>
		/// 表示色:通常.
		/// </summary>
		readonly Color normal = Color.white;

		/// <summary>
		/// 表示色:値が指定されていない場合(分母が0以下).
		/// </summary>
		readonly Color none = Color.gray;
		
		/// <summary>
		/// 表示色:分子が分母以上、作成不能の場合.
		/// </summary>
		readonly Color disalbed = Color.red;

		/// <summary>
		/// 表示する.
		/// </summary>
		/// <param name="numerator">分子.</param>
		/// <param name="denominator">分母.</param>
		public void Draw(int numerator, int denominator)
		{
			// A denominator of 0 or less means no limit is set and shows a grey dash.
			if (denominator <= 0)
			{
				text.text = "-";
				text.color = none;
				return;
			}

			text.text = string.Format("{0} / {1}", numerator, denominator);
			// Red once the count reaches the limit, e.g. 3 / 3 or 4 / 3.
			text.color = numerator >= denominator ? disalbed : normal;
		}
	}
}
