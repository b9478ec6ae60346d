/*
 * Lists the player's presents and receives them, either one by id or all in a tab. The list reply
 * is kept in PresentList. Both receive requests write their reply to the same PresentReceivable
 * property, so that property holds the most recent receive of either kind.
 */
using System;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
    public class PresentService : ServiceBase
    {
        public ResponsePresentList PresentList { get; protected set;}

        public ResponsePresentRecieve PresentReceivable { get; protected set; }

        public System.Collections.IEnumerator RequestList()
        {
            HttpClient<ResponsePresentList> client = new HttpClient<ResponsePresentList>("present/list");
            yield return client.Execute();
            PresentList = client.GetResult();
        }

        /// <summary>
        /// Receives a single present; its id is sent as present_id.
        /// </summary>
        public System.Collections.IEnumerator RequestRecieveOne(int id)
        {
            var dic = new Dictionary<string, string>
            {
                {"present_id", id.ToString()}
            };

            HttpClient<ResponsePresentRecieve> client = new HttpClient<ResponsePresentRecieve>("present/receiveOne");
            yield return client.Execute(dic);
            PresentReceivable = client.GetResult();
        }

        /// <summary>
        /// Receives every present in a tab; the tab number is sent under the key tab_type.
        /// </summary>
        public System.Collections.IEnumerator RequestRecieveAll(int tabId)
        {
            var dic = new Dictionary<string, string>
            {
                {"tab_type", tabId.ToString()}
            };

            HttpClient<ResponsePresentRecieve> client = new HttpClient<ResponsePresentRecieve>("present/receiveAll");
            yield return client.Execute(dic);
            PresentReceivable = client.GetResult();
        }

        public class ResponsePresentList : CommonResponse
        {
            public List<Present> list;
        }

        /// <summary>
        /// Besides the received items, this reply carries the AP value and its timestamp, the same
        /// pair the AP recovery reply in ItemService returns.
        /// </summary>
        public class ResponsePresentRecieve : CommonResponse
        {
            public ResponseReceivable response;
            public int ap;
            public DateTime last_ap_date;
        }
    }
}
