using App.Util;
using System;

namespace App.Model
{
    /// <summary>
    /// 交換所ガシャ
    /// </summary>
	public class OtherGasha : ModelBase, IGasha
	{
        /// <summary>
        /// 画像のSSの名前
        /// </summary>
        public string ss_name;

        /// <summary>
        /// 背景のBGの名前
        /// </summary>
        public string bg_name;

        /// <summary>
        /// バナーのBGの名前
        /// </summary>
        public string banner_name;

        /// <summary>
        /// クリック時のリンク
        /// </summary>
        public string link;

        /// <summary>
        /// NEWマーク表示するか
        /// </summary>
        public bool notice_mark;

        /// <summary>
        /// ガシャ開催開始日
        /// </summary>
        public DateTime start_date;

        /// <summary>
        /// ガシャ開催終了日
        /// </summary>
        public DateTime end_date;

        #region IGasha

        /// <summary>
        /// 優先表示フラグ
        /// </summary>
        public int Priority
        {
            // The exchange gasha has no priority, so this sorts last behind every premium gasha
            // and logs an error each time it is read.
            get
            {
                //交換所ガシャにはない情報なので最低優先度を返す
                UnityEngine.Debug.LogError("shop gasha not have 'priority' property.");
                return int.MaxValue;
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

        /// <summary>
        /// ピックアップユニットIDリスト
        /// </summary>
        public long[] UnitIds
        {
            get
            {
                // Callers must handle null here; reading this property also logs an error.
                UnityEngine.Debug.LogError("shop gasha not have 'unit_ids' property.");
                return null;
            }
        }

        /// <summary>
        /// 回すのにチケットを使用するのか
        /// </summary>
        /// <returns></returns>
        public bool IsUsableTicket()
        {
            // Exchange gashas never use tickets, never allow multiple draws and never show an
            // expiry.
            return false;
        }

        /// <summary>
        /// 現在表示期間かどうか。
        /// </summary>
        /// <returns></returns>
        public bool IsInSession()
        {
            // Only the date window applies; unlike Patrol there is no daily time window or weekday
            // check.
            return AppTime.IsDateInRange(start_date, end_date);
        }

        /// <summary>
        /// 複数回チャレンジできるか
        /// </summary>
        /// <returns></returns>
        public bool CanLump()
        {
            return false;
        }

        /// <summary>
        /// 有効期限の表示を有効にするか
        /// </summary>
        /// <returns></returns>
        public bool ShowExpiry()
        {
            return false;
        }

        /// <summary>
        /// ガシャ終了期限
        /// </summary>
        /// <returns></returns>
        public DateTime GetExpiryDate()
        {
            return end_date;
        }

        public GashaType GetGashaType()
        {
            // Other together with the Shop scene and ID 0 marks a draw that is not tied to a
            // premium gasha record.
            return GashaType.Other;
        }

        /// <summary>
        /// 結果を出す時に使用するシーンラベル
        /// </summary>
        /// <returns></returns>
        public SceneLabel GetGashaAnimeScene()
        {
            return SceneLabel.Shop;
        }

        /// <summary>
        /// 結果を出す時に使用するID
        /// </summary>
        /// <returns></returns>
        public long GetGashaID()
        {
            return 0;
        }

        #endregion
    }
}
