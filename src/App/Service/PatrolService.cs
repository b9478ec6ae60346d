/*
 * Runs the patrol requests to the server as coroutines: list, start, complete, tutorial complete,
 * shortcut and cancel. Each stores its parsed reply in a public field once the request finishes.
 * Complete and shortcut both use the ResponseComplete shape and write the same ResponseComplete
 * field. The tutorial variant writes its own field. The reply types are declared at namespace
 * level, so other code in App.Service can use them too.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
    public class PatrolService : ServiceBase
    {
        /// <summary>
        /// The field shares its name with its type ResponseList; C# resolves each use from context.
        /// </summary>
        public ResponseList ResponseList;
        public CommonResponse ResponseStart;
        public ResponseComplete ResponseComplete;
        public ResponseComplete ResponseCompleteTutorial;
        public CommonResponse ResponseCancel;

        public System.Collections.IEnumerator RequestList()
        {
            var client = new HttpClient<ResponseList>("patrol/list");
            yield return client.Execute();
            this.ResponseList = client.GetResult();
        }

        /// <summary>
        /// The parameter dulation is sent under the key "duration". Only patrol.id is read from the
        /// patrol object.
        /// </summary>
        public System.Collections.IEnumerator RequestStart(Model.Patrol patrol, int deckId, int dulation)
        {
            var reqParams = new Dictionary<string, string> {
                {"patrol_id", patrol.id.ToString()},
                {"deck_id", deckId.ToString()},
                {"duration", dulation.ToString()},
            };

            var client = new HttpClient<CommonResponse>("patrol/start");
            yield return client.Execute(reqParams);
            ResponseStart = client.GetResult();
        }

        public System.Collections.IEnumerator RequestComplete(int patrolId)
        {
            var reqParams = new Dictionary<string, string> {
                {"patrol_id", patrolId.ToString()},
            };

            var client = new HttpClient<ResponseComplete>("patrol/complete");
            yield return client.Execute(reqParams);
            this.ResponseComplete = client.GetResult();
        }

        /// <summary>
        /// This hits the same endpoint as RequestComplete, adding is_tutorial set to "1". The reply
        /// goes to a separate field, so it never overwrites ResponseComplete.
        /// </summary>
        public System.Collections.IEnumerator RequestCompleteTutorial(int patrolId)
        {
            var reqParams = new Dictionary<string, string> {
                {"patrol_id", patrolId.ToString()},
                {"is_tutorial", "1"},
            };

            var client = new HttpClient<ResponseComplete>("patrol/complete");
            yield return client.Execute(reqParams);
            ResponseCompleteTutorial = client.GetResult();
        }

        /// <summary>
        /// The shortcut reply is stored in ResponseComplete, the same field RequestComplete writes,
        /// so whichever of the two finished last is what readers see.
        /// </summary>
        public System.Collections.IEnumerator RequestShortcut(int patrolId, int useCoin)
        {
            //APIリクエスト
            var reqParams = new Dictionary<string, string> {
                {"patrol_id", patrolId.ToString()},
                {"use_coin", useCoin.ToString()},
            };

            var client = new HttpClient<ResponseComplete>("patrol/shortcut");
            yield return client.Execute(reqParams);
            ResponseComplete = client.GetResult();
        }

        public System.Collections.IEnumerator RequestCancel(int patrolId)
        {
            var reqParams = new Dictionary<string, string> {
                {"patrol_id", patrolId.ToString()},
            };

            var client = new HttpClient<CommonResponse>("patrol/cancel");
            yield return client.Execute(reqParams);
            ResponseCancel = client.GetResult();
        }
    }

    public class ResponseList : CommonResponse
    {
        public List<Patrol> list;
    }
    /// <summary>
    /// Shared by the complete and shortcut replies; patrol_rewards carries the granted rewards and
    /// the remaining fields carry the level and coin figures the server sends back.
    /// </summary>
    public class ResponseComplete : CommonResponse
    {
        public ResponseReceivable patrol_rewards;
        public int achived_level;
        public int use_coin;
        public int coin;
        public int free_coin;
        public int pay_coin;
    }
}
