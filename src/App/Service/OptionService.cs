/*
 * Sends the player's option settings to the server and keeps the settings the server sends back in
 * Info. Info is null after any failed or missing reply.
 */
using System.Collections.Generic;

namespace App.Service
{
    public class OptionService : ServiceBase
    {
        public Model.Option Info { get; protected set; }

        /// <summary>
        /// ユーザオプションの情報更新。
        /// </summary>
        public System.Collections.IEnumerator RequestUpdate(Model.Option option)
        {
            // All seven settings go into every request, including unchanged ones, each converted
            // with ToString.
            var reqParams = new Dictionary<string, string> {
                { "push_system", option.push_system.ToString() },
                { "push_ap", option.push_ap.ToString() },
                { "push_patrol", option.push_patrol.ToString() },
                { "push_friend", option.push_friend.ToString() },
                { "push_guild_rival_pop", option.push_guild_rival_pop.ToString() },
                { "bgm", option.bgm.ToString() },
                { "se", option.se.ToString() },
            };
            HttpClient<ResponseOption> client = new HttpClient<ResponseOption>("option/update");
            yield return client.Execute(reqParams);

            // Info is cleared before the reply is checked, so after a failure it reads null rather
            // than the previously saved settings.
            Info = null;
            ResponseOption result = client.GetResult();
            if (result == null || result.IsError)
            {
                yield break;
            }

            // Info takes the server's copy of the options, not the option object that was passed
            // in.
            Info = result.option;
        }

        public class ResponseOption : CommonResponse
        {
            public Model.Option option;
        }
    }
}
