using UnityEngine;

namespace UI.Module.LoadingData
{
	public enum LoadingDataStatus
	{
		/// <summary>
		/// NoWork is 0, the default; the stages run in the order listed.
		/// </summary>
		NoWork			= 0,		// 作業なし
		Predownload,				// プリダウンロード
		Preload,					// プリロード
		Complete,					// 完了
	}
}
