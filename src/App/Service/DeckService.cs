/*
 * Posts deck changes to the server. RequestEdit sends a deck's leader, riders and auto-create flag
 * to "deck/edit", and RequestBgm sets a deck's music id through "deck/bgm". Each coroutine stores
 * the parsed result in its own property, which is only meaningful after that coroutine has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using App.Service;
using UnityEngine;

namespace App.Service
{
	public class DeckService : ServiceBase
    {
		public CommonResponse			Common { get; private set; }
		public ResponseDeckEdit 		ResponseDeckEdit{ get; protected set;}

        //----------------------------------------------------
        public IEnumerator RequestEdit(int deckID, int leaderId, List<int> riderIdList, bool isAutoCreate)
        {
            // The flag is sent as 1 or 0 rather than as a boolean string.
            var auto = isAutoCreate ? 1 : 0;
			var reqParams = new Dictionary<string, string>();
			reqParams.Add("deck_id", deckID.ToString());
			reqParams.Add("leader_id", leaderId.ToString());
			reqParams.Add("is_auto_create", auto.ToString());
            for (var i = 0; i < riderIdList.Count; ++i)
            {
                // Rider keys are one-based in list order, so a list {7, 9} sends riders[1]=7 and
                // riders[2]=9.
                reqParams.Add(string.Format("riders[{0}]", i + 1), riderIdList[i].ToString());
            }
			var request = new HttpClient<ResponseDeckEdit>("deck/edit");

			yield return request.Execute(
					reqParams,
					true,
					true,
					null, true
			);

			ResponseDeckEdit = request.GetResult();
		}
		public IEnumerator RequestBgm(int deckId, int bgmId)
		{
			var reqParams = new Dictionary<string, string>();
			reqParams.Add("deck_id", deckId.ToString());
			reqParams.Add("bgm_id", bgmId.ToString());
			var client = new HttpClient<CommonResponse>("deck/bgm");
			yield return client.Execute(
					reqParams,
					true, true, null, true
					);
			Common = client.GetResult();
		}
	}
}
