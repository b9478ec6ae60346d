namespace App.Service
{
    /// <summary>
    /// Fields every reply carries: the server clock, and the error block the server sends with a
    /// failed request.
    /// </summary>
    public class CommonResponse
    {
        /// <summary>サーバーの現在時刻。</summary>
        public System.DateTime server_time;

        /// <summary>エラー情報。成功時は null。</summary>
        public PhpErrorMessage error;

        /// <summary>The reply is an error when the server sent an error block.</summary>
        public bool IsError { get { return error != null; } }

        /// <summary>An error whose action is Return: the player goes back to the previous screen.</summary>
        public bool IsErrorReturn { get { return error != null && error.IsErrorActionReturn; } }

        /// <summary>The server's error code as a number; 0 without an error block.</summary>
        public int ErrorCode { get { int code; return error != null && int.TryParse(error.error_code, out code) ? code : 0; } }
    }
}

namespace App.Service
{
    /// <summary>
    ///   <para>通信レスポンスのベース。</para>
    /// </summary>
    public class CommonResponse<T> : CommonResponse
    {
        /// <summary>レスポンスが無いAPIでは nullが入る。</summary>
        public T response;
    }
}
