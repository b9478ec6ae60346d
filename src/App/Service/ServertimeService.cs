/*
 * Requests the server clock from an endpoint that returns only the common fields, and copies
 * server_time into ServerTime.
 */
namespace App.Service
{
    public class ServertimeService : ServiceBase
    {
        ///<summary>サーバーの現在時刻を返します</summary>
        public System.DateTime ServerTime { get; protected set; }

        public System.Collections.IEnumerator RequestServertime()
        {
            var client = new HttpClient<CommonResponse>("servertime/index");
            yield return client.Execute();
            CommonResponse result = client.GetResult();
            // A null reply leaves ServerTime unchanged, which is default(DateTime) before the
            // first success. A reply with an error block still updates ServerTime.
            if (result != null)
                ServerTime = result.server_time;
        }
    }
}
