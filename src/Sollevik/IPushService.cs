using System;
using System.Collections;

namespace Sollevik
{
	/// <summary>
	/// プッシュ通知
	/// </summary>
	public enum RemoteNotificationTypes
	{
		/// <summary>
		/// Bit flags; combine them with |, so Alert|Sound is 5.
		/// </summary>
		None	= 0,
		Alert	= (1 << 0),
		Badge	= (1 << 1),
		Sound	= (1 << 2),
	}

	/// <summary>
	/// Register also takes handlers for launches from a notification and for notifications received
	/// while running.
	/// </summary>
	public interface IPushService
	{
		/// <summary>
		/// プッシュ通知のタイプを登録
		/// </summary>
		/// <param name="notificationTypes">プッシュ通知タイプ</param>
		/// <param name="onSuccess">成功時に実行されるコールバック</param>
		/// <param name="onError">エラー時に実行されるコールバック</param>
		void Register( RemoteNotificationTypes notificationTypes, Action<PushToken> onSuccess, Action<Error> onError, Action<string, Hashtable> onLaunchFromRemoteNotification, Action<string, Hashtable> onReceiveRemoteNotification );

		/// <summary>
		/// ローカル通知を追加
		/// 時刻を選べないようにする
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="interval">[RESERVED]設定秒数後の通知（通知直後にアプリを閉じた場合受け取れない）</param>
		/// <param name="sound">[RESERVED]サウンドファイルのパス（デフォルト音はnull）</param>
		/// <param name="tag">ローカル通知を特定するための数値</param>
		void ScheduleLocalNotification( string message="", int interval=0, string sound=null, int tag=0 );

        /// <summary>
        /// キャンセルローカル通知
        /// </summary>
        /// <param name="tag">ローカル通知を特定するための数値</param>
        void CancelLocalNotification( int tag );
	}
}
