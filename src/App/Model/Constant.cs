/*
 * Constant master record with a key, a string value, a type code (bool, int, float or string) and
 * an optional date and time window. GetValue converts the raw value according to type. When
 * parsing fails or the code is unknown, it logs an error and falls back to the raw string. The
 * typed getters then cast that boxed result. The many string constants are only key names, so the
 * getter a caller picks must agree with the row's type field.
 */
using System;
using System.Globalization;

using UnityEngine;
using App.Util;

namespace App.Model
{
    [Serializable]
    public class Constant : ModelBase
    {
        // 固定値の定義
        /// <summary>BOOL型</summary>
        public const int TypeBool = 1;
        /// <summary>INT型</summary>
        public const int TypeInt = 2;
        /// <summary>FLOAT型</summary>
        public const int TypeFloat = 3;
        /// <summary>STRING型</summary>
        public const int TypeString = 4;

        // ユニット
        public const string UnitEnhanceCostN = "unit_enhance_cost_n";
        /// <summary>
        /// Like every key constant here, this holds only a key name and nothing ties it to a type,
        /// so the matching row's type field decides what GetValue returns.
        /// </summary>
        public const string UnitEnhanceCostM = "unit_enhance_cost_m";
        public const string UnitEnhanceExpN = "unit_enhance_exp_n";
        public const string UnitEnhanceExpM = "unit_enhance_exp_m";
        public const string UnitEnhanceExpX = "unit_enhance_exp_x";
        public const string UnitSellM = "unit_sell_m";
        public const string UnitSellN = "unit_sell_n";
        public const string UnitSellMaxSelect = "unit_sell_max_select";
        public const string UnitRankupItemN = "unit_rankup_item_n";
        public const string UnitRankMax = "unit_rank_max";
        public const string UnitRankMaxLast = "unit_rank_max_last";
        public const string UnitShowLeaderAbility = "unit_show_leader_ability";
        public const string UnitEnhanceSpecialSkillWeightBoost = "unit_enhance_special_skill_weight_boost";

        // エンブレム
        public const string EmblemEnhanceCost = "emblem_enhance_cost";
        public const string EmblemEnhanceN = "emblem_enhance_n";
        public const string EmblemEnhanceProbabilityBoost = "emblem_enhance_probability_boost";

        // お知らせ
        public const string OpenNewsLevel = "open_news_level";
        public const string CoinMax = "user_coin_max"; // 魔法石のみなのでそのまま流用し、name属性にだけはcoinで記述
        public const string CashMax = "user_cash_max";
        public const string FriendPtMax = "user_friendpoint_max";
        public const string MedalMax = "user_medal_max";
        public const string ItemMax = "user_item_max";

        // ユーザー
        public const string LevelCap = "user_level_cap";
        public const string RecoverApSec = "user_recovery_sec_ap";
        public const string ApLimitN = "user_ap_limit_n";
        public const string UnitEnhanceItemMax = "user_unit_enhance_item_max";
        public const string UserStartdashDays = "user_startdash_days";

        // ショップ
        public const string ShopExtendUnitCoin = "shop_extend_unit_coin";
        public const string ShopExtendUnitNum = "shop_extend_unit_num";

        // アチーブメント
        public const string AchievementDailyUnlockLevel = "achievement_daily_unlock_level";

        // バトル
        public const string BattleContinueCoin = "battle_continue_coin";
        public const string BattleAttackDelayTime = "battle_attack_delay_time";
        public const string BattleDefenseContinuousTime = "battle_defense_continuous_time";
        public const string BattleKnockBackRate = "battle_knockback_rate";
        public const string BattleKnockBackRecoverSpeed = "battle_knockback_recover_speed";
        public const string BattleContinueKnockBackLength = "battle_continue_knockback_length";
        public const string BattleContinueStunTime = "battle_continue_stun_time";
        public const string BattleCarrierSpeed = "battle_carrier_speed";
        public const string BattleSpecialPointUpRate = "battle_special_point_up_rate";
        /// <summary>
        /// The eight drop-rate keys differ only in their last digit, 0 through 7.
        /// </summary>
        public const string BattleRewardDropRate0 = "battle_reward_drop_rate_0";
        public const string BattleRewardDropRate1 = "battle_reward_drop_rate_1";
        public const string BattleRewardDropRate2 = "battle_reward_drop_rate_2";
        public const string BattleRewardDropRate3 = "battle_reward_drop_rate_3";
        public const string BattleRewardDropRate4 = "battle_reward_drop_rate_4";
        public const string BattleRewardDropRate5 = "battle_reward_drop_rate_5";
        public const string BattleRewardDropRate6 = "battle_reward_drop_rate_6";
        public const string BattleRewardDropRate7 = "battle_reward_drop_rate_7";
        public const string BattleFeverCriticalRate = "battle_fever_critical_rate";
        public const string BattleMaxSaveReadCount = "battle_max_save_read_count";
        public const string BattleSummonPointOnContinue = "battle_continue_summon_point";

        // ライドエナジー視覚効果閾値
        public const string BattleRideEnergyThresholdMiddle = "ride_energy_threshold_middle";
        public const string BattleRideEnergyThresholdLarge = "ride_energy_threshold_large";

        /// <summary>ショートカット開放ユーザーレベル</summary>
        public const string PatrolUnlockLevel = "patrol_unlock_level";
        /// <summary>リーダースキルに乗算する定数</summary>
        public const string PatrolShortcutM = "patrol_shortcut_m";
        /// <summary>スペシャルスキルに乗算する定数</summary>
        public const string PatrolShortcutN = "patrol_shortcut_n";

        // URLスキーム
        public const string StoreUrlIos = "store_url_ios";
        public const string StoreUrlAndroid = "store_url_android";

        // ショップ
        public const string ShopRecoverApCoin = "shop_recover_ap_coin";

        // 各種Webビューを表示するURL
        public const string WebviewUrlOfficial = "webview_url_official";
        public const string WebviewUrlCsIos = "webview_url_cs_ios";
        public const string WebviewUrlCsAndroid = "webview_url_cs_android";

        // 日付情報
        /// <summary>
        /// 次の日として認識する開始時刻(HOUR)
        /// </summary>
        public const string NextDayHourThreshold = "next_day_hour_threshold";

        /// <summary>
        /// 最新のお知らせを再取得する更新チェックインターバル（秒指定）
        /// </summary>
        public const string WhatsnewLoadIntervalSeconds = "whatsnew_load_interval_seconds";

        /// <summary>
        /// コイン単価
        /// </summary>
        public const string CoinUnitPrice = "coin_unit_price";

        /// <summary>
        /// コイン購入ディセーブルの施行日の挙動を制御する
        /// </summary>
        public const string CoinSaleDisabled = "coin_sale_disabled";

        /// <summary>
        /// コイン購入ディセーブルの施行日の通常表示をサーバから配信するためのキー設定
        /// </summary>
        public const string CoinSaleDisabledText = "coin_sale_disabled_text";

        /// <summary>
        /// コイン購入終了タイマーが0になったときの挙動を制御する
        /// </summary>
        public const string CoinSaleEnd = "coin_sale_end";

        /// <summary>
        /// コイン購入終了タイマーが0になったときの表示テキスト
        /// </summary>
        public const string CoinSaleEndText = "coin_sale_end_text";

        /// <summary>
        /// 認証切れエラー発生までの時間
        /// </summary>
        public const string DownloadTimeoutSecond = "download_timeout_second";

        /// <summary>
        /// キャッシュ圧縮
        /// </summary>
        public const string CachingCompressionEnabled = "caching_compression_enabled";
        /// <summary>
        /// キャッシュ失効
        /// </summary>
        public const string CachingExpirationDelay = "caching_expiration_delay";
        /// <summary>
        /// ダウンロード時の空き容量
        /// </summary>
        public const string CachingMaximumAvailableDiskSpace = "caching_maximum_available_diskspace";

        // チュートリアル
        public const string TutorialEnhanceItemId = "tutorial_enhance_item_id";
        public const string TutorialEnhanceItemNum = "tutorial_enhance_item_num";

        /// <summary>
        /// ダウンロード経過ログ出力
        /// </summary>
        public const string LogDownloadProgressEnabled = "log_download_progress_enabled";
        /// <summary>
        /// ダウンロード検証対象バージョン
        /// </summary>
        public const string LogDownloadProgressVersion = "log_download_progress_version";
        /// <summary>
        /// ログ出力間隔（単位：秒）
        /// </summary>
        public const string LogDownloadProgressInterval = "log_download_progress_interval";

        /// <summary>
        /// お気に入りシリーズに設定したシリーズの特攻補正倍率　通常時
        /// </summary>
        public const string FavoriteSeriesAttackUpRateNormal = "favorite_series_attack_up_rate_normal";

        /// <summary>
        /// お気に入りシリーズに設定したシリーズの特攻補正倍率　イベント発生時
        /// </summary>
        public const string FavoriteSeriesAttackUpRateEvent = "favorite_series_attack_up_rate_event";

        /// <summary>
        /// ギルドメンバー最大数
        /// </summary>
        public const string GuildMemberMax = "guild_member_max";

        /// <summary>
        /// ゲーム停止日
        /// </summary>
        public const string AppCloseDate = "app_close_dt";

        /// <summary>
        /// These five keys have no group heading but are plain key names like the rest.
        /// </summary>
        public const string BurningTimeBoost = "burning_time_boost";
        public const string BoostTargetLevel = "boost_target_level";
        public const string BoostFactorExp = "boost_factor_exp";
        public const string BoostFactorAp = "boost_factor_ap";
        public const string BoostFactorCash = "boost_factor_cash";

        /// <summary>
        /// id is separate from key; the error log in GetValue reports key, type and value, not id.
        /// </summary>
        public long id;

        /// <summary>キー</summary>
        public string key;
        /// <summary>値</summary>
        public string value;
        /// <summary>タイプ(BOOL | INT | FLOAT | STRING)</summary>
        public int type;
        /// <summary>優先度</summary>
        public int priority;
        /// <summary>表示開始日付</summary>
        public string start_date;
        /// <summary>表示終了日付</summary>
        public string end_date;
        /// <summary>表示開始時刻</summary>
        public string start_time;
        /// <summary>表示終了時刻</summary>
        public string end_time;
        /// <summary>ステータス(USE | STOP)</summary>
        public string status;

        /// <summary>
        /// StartDate and EndDate reconvert the string fields on every access, and IsInSession reads
        /// them on each call.
        /// </summary>
        public DateTime StartDate { get { return start_date.ToDateTime(); } }
        public DateTime EndDate { get { return end_date.ToDateTime(); } }

        /// <summary>
        /// 値と型を返す
        /// </summary>
        public object GetValue()
        {
            // type is compared against the four Type constants; any other code matches no case and
            // reaches the error log below.
            switch( type )
            {
            case TypeBool:
                // Only the exact string "1" is true; "true", "0", null or anything else yields
                // false rather than the fallback.
                return value == "1";
            case TypeInt:
                int dummy_i;
                // int.TryParse with no culture argument uses the current culture and integer
                // style, so "12" parses while "1.5" or "1,000" fail and drop to the fallback.
                if( int.TryParse( value, out dummy_i ) ) return dummy_i;
                // This is break rather than return, so a failed parse continues to the shared
                // error path instead of returning 0.
                break;
            case TypeFloat:
                float dummy_f;
                // The invariant culture makes "1.5" parse the same way on devices whose locale
                // uses a comma decimal separator; NumberStyles.Float allows a sign, an exponent
                // and surrounding spaces, but not thousands separators.
                if( float.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out dummy_f ) ) return dummy_f;
                break;
            case TypeString:
                // String rows return value as it is, including null.
                return value;
            }
            // Reached on a failed int or float parse and on an unknown type code; both return the
            // raw string, so the result is non-null only if value is.
            Debug.LogErrorFormat( "Undefined value, key = {0}, type = {1}, val = {2}", key, type, value );
            return value;
        }

        /// <summary>
        /// 指定キーの Boolean 型データを取得。
        /// </summary>
        public bool GetBool()
        {
            // The cast unboxes GetValue's result, so it succeeds only for a bool row; any other
            // row, or a fallback string, throws InvalidCastException.
            return (bool)GetValue();
        }

        /// <summary>
        /// 指定キーの Integer 型データを取得。
        /// </summary>
        public int GetInt()
        {
            // Unboxing needs a boxed int exactly, so a float row, or a failed parse that returned
            // the raw string, throws InvalidCastException.
            return (int)GetValue();
        }
        /// <summary>
        /// 指定キーの Float 型データを取得。
        /// </summary>
        public float GetFloat()
        {
            // Likewise, only a float row that parsed succeeds; an int row throws rather than
            // converting, since unboxing does not widen.
            return (float)GetValue();
        }

        /// <summary>
        /// 指定キーの String型データを取得。
        /// </summary>
        public string GetString()
        {
            // This is a reference cast, so it also succeeds for the fallback string of a failed
            // int or float row, but throws for bool, int and float results.
            return (string)GetValue();
        }

        public bool IsInSession()
        {
            // Uses the AppTime overloads without a now argument and checks only the date and
            // time-of-day windows, with no weekday.
            return AppTime.IsDateInRange( StartDate, EndDate ) &&
                AppTime.IsTimeInRange( new Hms(start_time), new Hms(end_time) );
        }
    }
}
