using System;
using System.Collections;

namespace Sollevik
{
	/// <summary>
	/// RealTime Message Service(RMS)
	/// </summary>
	public interface IRmsService
	{
		/// <summary>
		/// チャンネルに参加する
		/// </summary>
		/// <param name="channel">チャンネル名</param>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void JoinTo( string channel, Action<RmsResult> onSuccess, Action<Error> onError );

		/// <summary>
		/// チャンネルから離脱する
		/// </summary>
		/// <param name="channel">チャンネル名</param>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		void LeaveFrom( string channel, Action<RmsResult> onSuccess, Action<Error> onError );

		/// <summary>
		/// チャンネルのイベントを登録する
		/// </summary>
		/// <param name="channel">チャンネル名</param>
		/// <param name="eventName">イベント名</param>
		/// <param name="onSuccess">成功時に実行されるCallback</param>
		/// <param name="onError">エラー時に実行されるCallback</param>
		/// <param name="callback">データ受信時に実行されるデリゲート</param>
		void RegisterEvent( string channel, string eventName, Action<RmsResult> onSuccess, Action<Error> onError, Action<Hashtable> callback );
	}
}
