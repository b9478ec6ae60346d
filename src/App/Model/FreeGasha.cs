/*
 * A free gasha bought with points. It implements IGasha with fixed answers for tickets, lump draws
 * and expiry display. It is in session only when the current date falls in its date range and the
 * current time of day falls in its daily time window.
 */
using System;
using App.Util;

namespace App.Model
{
    /// <summary>
    /// 無料ガシャ。
    /// </summary>
    public class FreeGasha : ModelBase, IGasha
    {
        public int id;         // ガシャID
        public int priority;   // 表示順
        public string title;   // 名前
        public string description;      //説明文
        public int price;               // 価格(ポイント)
        public string ss_name;          // ラインナップ名
        public string bg_name;          // 背景の画像名
        public string banner_name;      // バナー名/LobbyScene
        public DateTime start_date;     // 開始日
        public DateTime end_date;       // 終了日
        public int day_of_week;         // 曜日
        public string start_time;       // 開始時間
        public string end_time;         // 終了時間
        public long[] unit_ids;          // 対象ロード


        public int Priority { get { return priority; } }
        public string SsName { get { return ss_name; } }
        public string BgName { get { return bg_name; } }
        public string BannerName { get { return banner_name; } }
        public long[] UnitIds { get { return unit_ids; } }

        /// <summary>
        /// Integer division of point by price, capped at max. Example: 250 points at price 100 with
        /// max 10 gives 2. A price of 0 throws DivideByZeroException.
        /// </summary>
        public int CalcLotCount(int point, int max) { return Math.Min(point / price, max); }
        public bool IsUsableTicket() { return false; }     // アイテム使用不可
        /// <summary>
        /// Both checks must pass: the calendar range and the daily window parsed from start_time
        /// and end_time.
        /// </summary>
        public bool IsInSession() { return AppTime.IsDateInRange(start_date, end_date) && AppTime.IsTimeInRange(new Hms(start_time), new Hms(end_time)); }
        public bool CanLump() { return true; }                // まとめて引くボタン使用可
        public bool ShowExpiry() { return false; }            // 有効期限表示なし
        public DateTime GetExpiryDate() { return end_date; }  // 有効期限データ返却
        public GashaType GetGashaType() { return GashaType.Free; }
        public SceneLabel GetGashaAnimeScene() { return SceneLabel.GashaPlay; }
        public long GetGashaID() { return id; } 
    }
}
