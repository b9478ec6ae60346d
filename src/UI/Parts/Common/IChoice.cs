using System;
using UnityEngine;
using UI.Parts.Common.Icon;

namespace UI.Parts.Common
{
	/// <summary>
	/// 選択肢
	/// </summary>
	public interface IChoice
	{
		/// <summary>
		/// Handler run when this choice is selected.
		/// </summary>
		Action OnSelect { get; set; }

		/// <summary>
		/// 切り替え
		/// </summary>
		void Toggle();

		/// <summary>
		/// 選択
		/// </summary>
		void On();

		/// <summary>
		/// 解除
		/// </summary>
		void Off();

		/// <summary>
		/// 現在選択中かどうか
		/// </summary>
		/// <returns></returns>
		bool IsSelected();

		/// <summary>
		/// Keyを取得
		/// </summary>
		/// <returns>選択したKey</returns>
		string GetKey();

	}
}
