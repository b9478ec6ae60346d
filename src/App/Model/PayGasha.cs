/*
 * Describes a paid gasha with its prices, ticket options, schedule, art names and draw counts, and
 * exposes it through IGasha. Availability requires both a date range and a daily time window. The
 * ticket helpers return empty results when no ticket id is set.
 */
using System;
using App.Util;

namespace App.Model
{
	public class PayGasha : ModelBase, IGasha
	{
		/// <summary>
		/// Flag fields use 1 for yes; any other value counts as no.
		/// </summary>
		const int IsYes = 1;	// 「はい」

		public int id;	// pay_gasha_id
		/// <summary>ガチャ優先度</summary>
		public int priority;

		public string title;	// ガチャ名
		public string description;	// 説明文
		public int is_ticket_only;	// チケット限定(0:いいえ, 1:はい)
		public long ticket_id;	// チケットID
		public long gasha_lineup_id;	// ガチャラインナップID
		public int price;	// 1回単価
		/// <summary>まとめて引いた場合の1回単価</summary>
		public int lump_price;
		/// <summary>プレミアム会員用1回単価 0:プレミアム会員用1回単価を使用しない</summary>
		public int premium_price;
		public int lump_num;
		/// <summary>まとめて引いた場合の追加回数</summary>
		public int add_lump_num;
		public string ss_name;	// ちゃ玉SSであり「chadama/pay_general1」のように使用
		public string bg_name;	// ちゃ玉BGであり「chadama/bg20151112cm」のように使用
		public string banner_name;	// ガチャ選択画面のバナー
		public int show_expiry;	// 残り期間を表示する
		public DateTime start_date;	// ガチャ開始日
		public DateTime end_date;	// ガチャ終了日
		public int day_of_week;	// 曜日（0:日, 1:月, 2:火, 3:水, 4:木, 5:金, 6:土, 9:毎日）
		public string start_time;	// 開始時間（時間は時:分:秒）
		public string end_time;	// 終了時間
		public PayGashaOption option;
		public long[] unit_ids;
		public string extra_bonus_text;	// PanupiUI用の文字列
		/// <summary>何回引いたか</summary>
		public int count_one;
		/// <summary>まとめて引いた回数</summary>
		public int count_lump;
		/// <summary>チケットで引いた回数</summary>
		public int count_ticket;

		public int Priority	{ get { return priority; } }

		public string SsName	{ get { return ss_name;} }

		public string BgName	{ get { return bg_name;} }

		public string BannerName	{ get { return banner_name;} }

		public long[] UnitIds { get { return unit_ids; } }

		public bool IsTicketOnly() { return is_ticket_only == IsYes; }

		public bool IsUsableTicket() { return ticket_id != 0; }

		/// <summary>
		/// Both checks must pass. The date must fall between start_date and end_date, and the clock
		/// time between start_time and end_time as parsed through Hms.
		/// </summary>
		public bool IsInSession() { return AppTime.IsDateInRange(start_date, end_date) && AppTime.IsTimeInRange(new Hms(start_time), new Hms(end_time)); }

		/// <summary>
		/// Needs more than one draw per lump, so lump_num 0 or 1 disables lump draws, as does
		/// ticket-only mode.
		/// </summary>
		public bool CanLump () { return !IsTicketOnly() && 1 < lump_num; }

		public bool ShowExpiry() { return show_expiry == IsYes; }

		public DateTime GetExpiryDate() { return this.end_date; }

		/// <summary>チケットのみならず、プレミアム半額チケットも考慮した判定をする</summary>
		public bool CanPayOnly(DateTime date)
		{
			// Returns true only when the gasha is not limited to tickets, premium_price is
			// positive, and AppTime reports that date is not the same app day.
			return !IsTicketOnly() && 0 < premium_price && !AppTime.IsSameAppDay(date);
		}

		public Item GetTicket()
		{
			// A ticket_id of 0 means no ticket. The id is narrowed to int for the master lookup.
			if (!IsUsableTicket()) { return null; }
			return Data.Item.GetByKey((int)ticket_id);
		}

		public int GetTicketNum()
		{
			// Returns 0 without a ticket; otherwise returns the player's held count.
			if (!IsUsableTicket()) { return 0; }
			return UserData.Item.GetCount(ticket_id);
		}

		public GashaType GetGashaType() { return GashaType.Pay; }

		public SceneLabel GetGashaAnimeScene() { return SceneLabel.GashaPlay; }

		public long GetGashaID() { return this.id; }
	}
}
