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
