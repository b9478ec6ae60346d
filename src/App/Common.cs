using UnityEngine;

namespace App
{
	/// <summary>
	/// Application内で使用する定数データの値を格納する
	/// </summary>
	/// <remarks>
	/// staticを使用しない値はこのパターンには含めない
	/// </remarks>
	/// 
	public struct Common
	{
		/// <summary>
		/// Values are in seconds: Min is 60, Hour is 3600 and Day is 86400.
		/// </summary>
		public const int Min		= (60);			//分
		public const int Hour		= (60 * Min);	//時間
		public const int Day		= (24 * Hour);	//日

		/// <summary>
		/// Upper bound of the volume scale.
		/// </summary>
		public const int VolumeMax			= 100;

		/// <summary>
		/// Highest emblem count shown.
		/// </summary>
		public const int EmblemDispNumMax	= 99;

		// FPS
		public const int FrameRateDefault = 30;
		/// <summary>
		/// The higher rate applies only while loading; otherwise FrameRateDefault applies.
		/// </summary>
		public const int FrameRateLoading = 60;
	}
}
