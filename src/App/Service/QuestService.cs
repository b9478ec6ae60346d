/*
 * Fetches the feature data for one quest from the server and keeps the reply in Feature. Read
 * Feature only after the coroutine completes.
 */
using System.Collections.Generic;

namespace App.Service
{
    public class QuestService : ServiceBase
    {
        public ResponseFeature Feature{ get; protected set;}

        /// <summary>
        /// フィーチャをAPIに問い合わせる。
        /// </summary>
        public System.Collections.IEnumerator RequestFeature(int questId)
        {
            // The quest id is the only parameter, sent as quest_id.
            var datas = new Dictionary<string, string> {{ "quest_id", questId.ToString() }};
            var client = new HttpClient<ResponseFeature>("quest/feature");
            yield return client.Execute(datas);
            Feature = client.GetResult();
        }

        public class ResponseFeature : CommonResponse
        {
            public Model.UserFeature feature;
        }
    }
}
