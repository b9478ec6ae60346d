/*
 * Asks the server for the maintenance state with a parameterless request and keeps the parsed
 * reply in ResponseCheck. That property stays null until RequestCheck has run to completion.
 */
namespace App.Service
{
    public class MaintenanceService : ServiceBase
    {
        /// <summary>メンテ状況Api通信</summary>
        public ResponseMaintenanceCheck ResponseCheck { get; protected set; }

        public System.Collections.IEnumerator RequestCheck()
        {
            var client = new HttpClient<ResponseMaintenanceCheck>("maintenance/check");
            yield return client.Execute();
            ResponseCheck = client.GetResult();
        }
    }

    public class ResponseMaintenanceCheck : CommonResponse
    {
        /// <summary>[flag]メンテ中かどうか。</summary>
        public bool d;
    }
}
