/*
 * Wraps the gasha HTTP endpoints as coroutines that fetch the gasha list, buy a draw and resolve a
 * choice draw. Each request builds a string-keyed form, runs an HttpClient typed to its response
 * class, yields while it executes, then stores the parsed result in a public property. Callers
 * must let the coroutine finish before reading GashaList, GashaResult or ChoiceResult; until then
 * each property still holds the previous response. RequestGashaChoice reads its ids from a
 * GashaChoice, the same type the purchase response carries in its choice field.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UI.Module.Gasha;

namespace App.Service
{
    public class GashaService : ServiceBase
    {
        /// <summary>
        /// Form keys for the purchase request; the values sent under them are mostly enum names
        /// lowercased.
        /// </summary>
        private const string ParamKeyGashaID = "id";
        private const string ParamKeyType = "type";
        private const string ParamKeyMode = "mode";
        private const string ParamKeyBox = "box";
        private const string ParamKeyIsPayOnly = "is_pay_only";

        /// <summary>
        /// ガシャ内容のレスポンスデータを取得します
        /// </summary>
        public ResponseGashaList GashaList { get; protected set; }

        /// <summary>
        /// ガシャ結果のレスポンスデータを取得します
        /// </summary>
        public ResponseGashaResult GashaResult { get; protected set; }

        /// <summary>
        /// 選択ガシャ結果のレスポンスデータを取得します
        /// </summary>
        public ResponseChoiceResult ChoiceResult { get; protected set; }

        /// <summary>
        /// 引くモードを指定します
        /// </summary>
        public enum GashaMode
        {
            /// <summary>
            /// Names are sent lowercased as the mode parameter, so Lump goes out as "lump".
            /// </summary>
            One,
            Lump,
            Ticket,
        }

        /// <summary>
        /// ガシャ開催情報を更新します
        /// </summary>
        /// <returns></returns>
        public IEnumerator RequestGashaList()
        {
            // The list call posts no parameters.
            var client = new HttpClient<ResponseGashaList>("gasha/list");
            yield return client.Execute();
            var res = client.GetResult();
            // Replaces the whole previous list response.
            GashaList = res;
        }

        /// <summary>
        /// 指定したガシャを引きます
        /// </summary>
        /// <param name="gasha">ガシャ情報</param>
        /// <param name="isLump">一括かどうか</param>
        /// <param name="isTicket">チケット使用かどうか</param>
        public IEnumerator RequestGashaPurchase(IGasha gasha, bool isLump, bool isTicket, GashaKeyType keyType, bool isPayOnly)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add(ParamKeyGashaID, gasha.GetGashaID().ToString());
            // The gasha type goes out as its enum name in lower case.
            datas.Add(ParamKeyType, gasha.GetGashaType().ToString().ToLower());
            // Mode is derived by GetGashaMode, so isLump=true with isTicket=true still sends
            // "lump".
            datas.Add(ParamKeyMode, GetGashaMode(isLump, isTicket).ToString().ToLower());
            // The box key is only sent for Box gashas; for every other type keyType is ignored.
            if (gasha.GetGashaType() == GashaType.Box)
            {
                datas.Add(ParamKeyBox, keyType.ToString().ToLower());
            }
            // The flag is encoded as "1" or "0" rather than a bool string.
            datas.Add(ParamKeyIsPayOnly, isPayOnly ? "1" : "0");

            var client = new HttpClient<ResponseGashaResult>("gasha/purchase");
            yield return client.Execute(datas);
            // Set only after Execute has finished, so reading it earlier returns the previous
            // purchase.
            GashaResult = client.GetResult();
        }

        /// <summary>
        /// 引くモードを取得します
        /// </summary>
        /// <param name="isLump"></param>
        /// <param name="isTicket"></param>
        /// <returns></returns>
        protected GashaMode GetGashaMode(bool isLump, bool isTicket)
        {
            // isLump wins over isTicket; with both false the mode falls back to One.
            if (isLump) return GashaMode.Lump;
            else if (isTicket) return GashaMode.Ticket;
            return GashaMode.One;
        }

        /// <summary>
        /// 選択ガシャを引きます。
        /// </summary>
        /// <param name="choice"></param>
        /// <returns></returns>
        public IEnumerator RequestGashaChoice(GashaChoice choice)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            // Reads choice.choseData.lineup_id, so choseData must be set before calling or this
            // throws.
            datas.Add("choice_id", choice.id.ToString());
            datas.Add("lineup_id", choice.choseData.lineup_id.ToString());

            var client = new HttpClient<ResponseChoiceResult>("gasha/choice");
            yield return client.Execute(datas);
            ChoiceResult = client.GetResult();
        }

        /// <summary>
        /// ガシャ開催情報一覧処理のレスポンスデータ
        /// </summary>
        public class ResponseGashaList : CommonResponse
        {
            /// <summary>
            /// One list per gasha category.
            /// </summary>
            public List<FreeGasha> free_gasha_list;
            public List<PayGasha> pay_gasha_list;
            public List<PremiumGasha> premium_gasha_list;
            public List<BoxGasha> box_gasha_list;
            public List<OtherGasha> other_gasha_list;
            public System.DateTime last_gasha_pay_date; // 最後の石ガシャを引いた日付
        }

        /// <summary>
        /// ガシャ結果処理のレスポンスデータ
        /// </summary>
        public class ResponseGashaResult : CommonResponse
        {
            /// <summary>
            /// Three receivable responses from the same draw, split by unit, option and box.
            /// </summary>
            public ResponseReceivable unit_response;
            public ResponseReceivable option_response;
            public ResponseReceivable box_response;
            public List<UserRider> result_riders;
            public int fixed_rider_num;
            public int coin;
            public int free_coin;
            public int pay_coin;
            public int friend_point;
            public int lot_num;
            public GashaChoice choice;          // 選択ガシャ用情報
        }

        /// <summary>
        /// Response to gasha/choice: one rider and its receivable data.
        /// </summary>
        public class ResponseChoiceResult : CommonResponse
        {
            public ResponseReceivable unit_response;
            public UserRider result_rider;
        }
    }
}
