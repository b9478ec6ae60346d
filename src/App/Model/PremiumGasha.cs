/*
 * Premium gasha entry from the server, exposed through IGasha so callers can treat it like other
 * gasha kinds. Flags arrive as ints and are compared against the private constants. A ticket_id of
 * 0 means no ticket. Both ticket lookups call IsUsableTicket first, so with no ticket GetTicket
 * returns null and GetTicketNum returns 0 without touching the item tables.
 */
using System;
using App.Util;

namespace App.Model
{
    /// <summary>
    /// ラセモンガシャ
    /// </summary>
	public class PremiumGasha : ModelBase, IGasha
    {
        /// <summary>
        /// Only the value 1 counts as yes; any other value, including 2, reads as no.
        /// </summary>
        private const int PayCoinOnlyYes = 1;
        private const int ShowExpiryYes = 1;

        /// <summary>
        /// Returned by GetGashaID as the id used when showing results.
        /// </summary>
        public int              id;

        /// <summary>
        /// 優先表示フラグ
        /// </summary>
        public int              priority;

        public string           title;

        public string           description;

        /// <summary>
        /// ガシャチケットID。
        /// 0 の場合はチケット無し。
        /// </summary>
        public long             ticket_id;

        /// <summary>
        /// ルビー消費数（無料ガシャ 0 ）
        /// </summary>
        public int              price;

        /// <summary>
        /// 課金
        /// </summary>
        public int              pay_coin_only;

        /// <summary>
        /// 有効期限の表示有無。
        /// 0 : 無し
        /// 1 : 有り
        /// </summary>
        public int              show_expiry;

        public string           ss_name;
        public string           bg_name;
        public string           banner_name;
        public DateTime         start_date;
        public DateTime         end_date;
        public int              day_of_week;
        public string           start_time;
        public string           end_time;
        
        /// <summary>
        /// ピックアップ対象ユニット一覧
        /// </summary>
        public long[]           unit_ids;


        /// <summary>
        /// 確定排出。
        /// </summary>
        public GashaRewards     rewards;

        /// <summary>
        /// 通常提供対象数
        /// </summary>
        public int              count_one;

        /// <summary>
        /// 各種優待提供対象数
        /// </summary>
        public int              count_lump;

        /// <summary>
        /// チケット提供対象数
        /// </summary>
        public int              count_ticket;

        #region IGasha

        /// <summary>
        /// 優先表示フラグ
        /// </summary>
        public int Priority
        {
            // The IGasha accessors below return the raw fields. Unlike the exchange gasha, every
            // one of them has data here and none logs an error.
            get
            {
                return priority;
            }
        }

        /// <summary>
        /// 画像のSSの名前
        /// </summary>
        public string SsName
        {
            get
            {
                return ss_name;
            }
        }

        /// <summary>
        /// 背景のBGの名前
        /// </summary>
        public string BgName
        {
            get
            {
                return bg_name;
            }
        }

        /// <summary>
        /// バナーのBGの名前
        /// </summary>
        public string BannerName
        {
            get
            {
                return banner_name;
            }
        }


        public long[] UnitIds
        {
            get
            {
                return unit_ids;
            }
        }

        /// <summary>
        /// 回すのにチケットを使用するのか
        /// </summary>
        /// <returns></returns>
        public bool IsUsableTicket()
        {
            // Any nonzero id, even a negative one, means the gasha uses a ticket.
            return ticket_id != 0;
        }

        /// <summary>
        /// 現在表示期間かどうか。
        /// </summary>
        /// <returns></returns>
        public bool IsInSession()
        {
            // Both the date range and the daily time window must hold. day_of_week is not part of
            // this check.
            return AppTime.IsDateInRange(start_date, end_date) && AppTime.IsTimeInRange(new Hms(start_time), new Hms(end_time));
        }

        /// <summary>
        /// 複数回チャレンジできるか
        /// </summary>
        /// <returns></returns>
        public bool CanLump()
        {
            // Lump draws are always reported as unavailable for this type, whatever count_lump
            // holds.
            return false;
        }

        /// <summary>
        /// 有効期限の表示を有効にするか
        /// </summary>
        /// <returns></returns>
        public bool ShowExpiry()
        {
            // The expiry is shown only when show_expiry is exactly 1.
            return show_expiry == ShowExpiryYes;
        }


        /// <summary>
        /// ガシャ終了期限
        /// </summary>
        /// <returns></returns>
        public DateTime GetExpiryDate()
        {
            return end_date;
        }

        /// <summary>
        /// チケットマスター
        /// </summary>
        /// <returns></returns>
        public Item GetTicket()
        {
            if (IsUsableTicket() == false)
            {
                return null;
            }
            // ticket_id is a long, but the item master here is keyed by int, so the id is narrowed
            // before the lookup.
            return Data.Item.GetByKey((int)ticket_id);
        }

        /// <summary>
        /// 所持しているチケットの個数
        /// </summary>
        /// <returns></returns>
        public int GetTicketNum()
        {
            if (IsUsableTicket() == false)
            {
                return 0;
            }
            // The count comes from the user's item inventory, keyed by the full long id.
            return UserData.Item.GetCount(ticket_id);
        }

        public GashaType GetGashaType()
        {
            return GashaType.Premium;
        }

        /// <summary>
        /// 結果を出す時に使用するシーンラベル
        /// </summary>
        /// <returns></returns>
        public SceneLabel GetGashaAnimeScene()
        {
            // Results play in the GashaPlay scene, whereas the exchange gasha uses the Shop scene.
            return SceneLabel.GashaPlay;
        }

        /// <summary>
        /// 結果を出す時に使用するID
        /// </summary>
        /// <returns></returns>
        public long GetGashaID()
        {
            return id;
        }

        #endregion

        /// <summary>
        /// 課金ガシャか
        /// </summary>
        /// <returns></returns>
        public bool IsPayCoinOnly()
        {
            // Compared the same way as show_expiry: only 1 marks a paid-coin-only gasha.
            return pay_coin_only == PayCoinOnlyYes;
        }
    }
}
