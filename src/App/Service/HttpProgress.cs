using System.Collections.Generic;
using System.Linq;

namespace App.Service
{
	/// <summary>
	/// 通信に伴う進捗情報の変更通知を受け取るインターフェイスを提供するクラス
	/// </summary>
	public static class HttpProgress
	{
		/// <summary>
		/// 現在の進捗情報
		/// </summary>
		private static Dictionary<int /* id */, bool /* 完了済み */> dictProgressId = new Dictionary<int, bool>();

		/// <summary>
		/// 進捗情報を初期化します
		/// </summary>
		public static void InitProgressIds()
		{
			// Clearing every id also makes IsTutorial return false, since tutorial state means
			// "any id is known".
			HttpProgress.dictProgressId.Clear();
		}

		/// <summary>
		/// 進捗情報を上書きします
		/// </summary>
		/// <param name="progressIds"></param>
		public static void SetProgressIds( Dictionary<int, bool> progressIds )
		{
			// The given dictionary itself is kept, so later CompleteProgress calls also change the
			// caller's dictionary.
			HttpProgress.dictProgressId = progressIds;
		}

		/// <summary>
		/// 進捗情報を完了済みにします
		/// </summary>
		/// <param name="progressId"></param>
		public static void CompleteProgress( int progressId )
		{
			// An id that is not yet known is added here as completed.
			HttpProgress.dictProgressId[ progressId ] = true;
		}

		/// <summary>
		/// 特定のプログレスを持っているかどうか確認します
		/// </summary>
		/// <param name="progressId"></param>
		/// <returns></returns>
		public static bool HasProgress( int progressId )
		{
			// True for incomplete ids as well; use IsCompletedProgress to test for completion.
			return HttpProgress.dictProgressId.ContainsKey( progressId );
		}

		/// <summary>
		/// 特定のプログレスが完了済みかどうか確認します
		/// </summary>
		/// <param name="progressId"></param>
		/// <returns></returns>
		public static bool IsCompletedProgress( int progressId )
		{
			if ( !HttpProgress.dictProgressId.ContainsKey( progressId ) )
			{
				return false;
			}
			return HttpProgress.dictProgressId[ progressId ];
		}

		/// <summary>
		/// チュートリアル中かどうか確認します
		/// </summary>
		/// <returns></returns>
		public static bool IsTutorial()
		{
			// Counts incomplete and completed ids alike.
			return HttpProgress.dictProgressId.Count != 0;
		}

		public static int[] CompletedProgressIds
		{
			get
			{
				// The order follows dictionary enumeration and is not sorted.
				return HttpProgress.dictProgressId
				.Where( pair => pair.Value )
				.Select( pair => pair.Key )
				.ToArray();
			}
		}
	}
}
