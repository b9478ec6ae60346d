/*
 * Sends item requests for creating, deleting and recovering AP to the server as coroutines. Each
 * request builds a string-keyed form from its arguments, runs an HttpClient against one endpoint
 * and stores what GetResult returned in a property. Callers must yield on the coroutine to the end
 * before reading that property. The same request overwrites the property each time it runs, and
 * the property stays null until its request first completes.
 */
using System.Collections.Generic;

namespace App.Service
{
    public class ItemService : ServiceBase
    {
        public ItemService.ResponseItemCreate ItemCreate { get; protected set;}

        public CommonResponse ItemDelete { get; protected set;}

        public ItemService.ResponseItemRecoverAp ItemRecoverAp { get; protected set; }

        public System.Collections.IEnumerator RequestCreate(App.Model.ItemCreate create)
        {
            // The count comes from create.GetCreateCount() rather than from a stored field, so
            // whatever that method derives is what the server receives as create_count.
            Dictionary<string, string> req = new Dictionary<string, string> {
                { "recipe_id", create.recipe.id.ToString() },
                { "create_count", create.GetCreateCount().ToString() }
            };

            HttpClient<ResponseItemCreate> client = new HttpClient<ResponseItemCreate>("item/create");
            yield return client.Execute(req);
            // The property is assigned only after Execute has been waited on, so during the
            // request it still holds the previous reply.
            ItemCreate = client.GetResult();
        }

        /// <summary>
        ///   <para>削除Api通信</para>
        /// </summary>
        public System.Collections.IEnumerator RequestDelete(int itemId)
        {
            Dictionary<string, string> req = new Dictionary<string, string> {
                { "item_id", itemId.ToString() },
            };

            HttpClient<CommonResponse> client = new HttpClient<CommonResponse>("item/delete");
            yield return client.Execute(req);
            ItemDelete = client.GetResult();
        }

        public System.Collections.IEnumerator RequestRecoverApItem(int itemId)
        {
            Dictionary<string, string> req = new Dictionary<string, string>()
            {
                { "item_id", itemId.ToString() },
            };

            HttpClient<ResponseItemRecoverAp> client = new HttpClient<ResponseItemRecoverAp>("item/recoverap");
            yield return client.Execute(req);
            ItemRecoverAp = client.GetResult();
        }

        public class ResponseItemCreate : CommonResponse
        {
            public ResponseReceivable result;
        }

        /// <summary>
        /// Parses the AP recovery reply: the AP value and its timestamp come back alongside the
        /// common server_time and error fields.
        /// </summary>
        public class ResponseItemRecoverAp : CommonResponse
        {
            public int ap;
            public System.DateTime last_ap_date;
        }
    }
}
