using System;
using Sollevik;
using App.Core;

namespace App.Model
{
	/// <summary>
	/// ガシャタイプ
	/// </summary>
	public enum GashaType
	{
		/// <summary>
		/// The explicit values fix each type's number, so reordering entries does not renumber
		/// them.
		/// </summary>
		Free = 0,
		Pay = 1,
		Box = 2,
		Premium = 3,
		Other = 4,
		Unknown = 5,
	}

	/// <summary>
	/// ガシャ
	/// </summary>
	public interface IGasha
	{
		/// <summary>
		/// 表示優先度
		/// </summary>
		int Priority { get; }

		/// <summary>
		/// 使用するSpritesetのID
		/// </summary>
		string SsName { get; }

		/// <summary>
		/// 背景画像名
		/// </summary>
		string BgName { get; }

		/// <summary>
		/// バナー画像名
		/// </summary>
		string BannerName { get; }

		/// <summary>
		/// 排出ユニットID
		/// </summary>
		long[] UnitIds { get; }

		/// <summary>
		/// 実行に必要なチケットを保有しているか
		/// </summary>
		/// <returns></returns>
		bool IsUsableTicket();

		/// <summary>
		/// Whether the gasha is currently within its active period.
		/// </summary>
		bool IsInSession();
		bool CanLump();
		/// <summary>
		/// When this is true, GetExpiryDate supplies the date that is shown.
		/// </summary>
		bool ShowExpiry();
		DateTime GetExpiryDate();
		GashaType GetGashaType();

		/// <summary>
		/// Scene used for the gasha animation.
		/// </summary>
		SceneLabel GetGashaAnimeScene();

		long GetGashaID();
	}
}
