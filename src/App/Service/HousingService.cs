/*
 * Fetches one user's housing set through SendRequest, which returns the parsed ResponseHousingList
 * directly rather than through a coroutine.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
    public class HousingService : ServiceBase
    {
        /// <summary>
        /// ハウジング一式の取得
        /// </summary>
        public ResponseHousingList RequestList(long uid)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());
            // The type field is always sent, with no value.
            datas.Add("type", string.Empty);
            return SendRequest<ResponseHousingList>("housing/list", datas);
        }
    }

    /// <summary>
    /// レスポンス
    /// </summary>
    public class ResponseHousingList : CommonResponse
    {
        public long uid;
        public UserHousingItem[] list;
    }
}
