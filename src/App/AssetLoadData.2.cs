using UnityEngine;
using Resource;
using App.Core;
using UI;

namespace App
{
	// アセット読み込みデータタイプ
	public enum AssetLoadDataType
	{
		/// <summary>
		/// The declaration order sets the numeric values (0 to 3), so add new kinds at the end to
		/// keep stored values stable.
		/// </summary>
		AdxBgm,				// BGM
		AdxSe,				// SE
		AdxRiderTrans,		// 変身ボイス
		AdxRiderSp,			// 必殺技ボイス
	}

	// アセット読み込みステータス
	public enum AssetLoadStatus
	{
		/// <summary>
		/// Starts at 1, so a zero default means no status has been set yet.
		/// </summary>
		Waiting = 1,		// ロード前
		Loading,			// ロード中
		LoadError,			// ロードエラー
		Loaded,				// ロード完了
	}

	// 事前ロード扱いなデータの参照先タイプ
	public enum PreloadFromDataType
	{
		/// <summary>
		/// None is -1 so that 0 stays the first real source.
		/// </summary>
		None = -1,

		AssetBundle,		//!< AssetBundle管理から参照
		AdxAsset,			//!< Adx管理から参照
	}
}
