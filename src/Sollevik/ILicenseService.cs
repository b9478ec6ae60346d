using System;
using System.Collections.Generic;

namespace Sollevik
{
	/// <summary>
	/// GetLicenses returns the data directly; ShowLicenses shows it on screen.
	/// </summary>
	public interface ILicenseService
	{
		/// <summary>
		/// OSSライセンス情報を取得
		/// </summary>
		/// <returns>OSSライセンス情報</returns>
		Dictionary<string, string> GetLicenses();

		/// <summary>
		/// OSSライセンス情報を表示
		/// </summary>
		/// <param name="onClose">画面を閉じたときのアクション</param>
		void ShowLicenses( Action onClose, Action<Error> onError );
	}
}
