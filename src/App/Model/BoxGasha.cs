/*
 * Master record for a box gasha that checks, against the player's inventory, whether a draw can
 * run with a chosen gold, silver or bronze key. GetKeyId maps the key type to its configured item
 * ID, and the count, ownership, name and item helpers all read through it. An ID of 0 for the box
 * or a key means no item is needed, which CanLot treats as an unlimited supply. The IGasha members
 * this kind of gasha lacks log an error and return null.
 */
using System;
using App.Util;

// Auto Generated.
// TableName: App.Models.BoxGasha
namespace App.Model
{
    /// <summary>BOXガシャ</summary>
    public class BoxGasha : ModelBase, IGasha
    {
        /// <summary>
        /// show_expiry is compared against this value; 0 or any other value hides the expiry.
        /// </summary>
        private const int ShowExpiryYes = 1;

        #region Serialized Fields

        /// <summary>ガシャID</summary>
        public int id;

        /// <summary>表示優先度</summary>
        public int priority;

        /// <summary>タイトル</summary>
        public string title;

        /// <summary>説明文</summary>
        public string description;

        /// <summary>BOX ID</summary>
        public int box_id;

        /// <summary>鍵"BRONZE_KEY_FOR_BOX_GASHA" ID</summary>
        public int bronze_key_id;

        /// <summary>鍵"SILVER_KEY_FOR_BOX_GASHA" ID</summary>
        public int silver_key_id;

        /// <summary>鍵"GOLD_KEY_FOR_BOX_GASHA" ID</summary>
        public int gold_key_id;

        /// <summary>まとめて開封できる数</summary>
        public int lump_num;

        /// <summary>バナー</summary>
        public string banner_name;

        /// <summary>抽出対象期限を表示：[0=No, 1=Yes]</summary>
        public int show_expiry;

        /// <summary>ガシャ開始日</summary>
        public DateTime start_date;

        /// <summary>ガシャ終了日</summary>
        public DateTime end_date;

        /// <summary>ガシャ開催曜日</summary>
        public int day_of_week;

        /// <summary>ガシャ開始時間</summary>
        public string start_time;

        /// <summary>ガシャ終了時間</summary>
        public string end_time;

        #endregion //Serialized Fields

        #region Properties

        public int Priority
        {
            get { return this.priority; }
        }

        public string SsName
        {
            get { UnityEngine.Debug.LogError("box gasha not have 'ss_name' property."); return null; }
        }

        public string BgName
        {
            get { UnityEngine.Debug.LogError("box gasha not have 'bg_name' property."); return null; }
        }

        public string BannerName
        {
            get { return this.banner_name; }
        }

        public long[] UnitIds
        {
            get { UnityEngine.Debug.LogError("box gasha not have 'unit_ids' property."); return null; }
        }

        #endregion

        #region Methods

        public bool IsUsableTicket()
        {
            return false;
        }

        /// <summary>
        /// ガシャ開催期間であるかを返す
        /// ※注意　check : UserGasha.IsInSession とは実装が異なります。
        /// </summary>
        public bool IsInSession()
        {
            // Both checks must pass: today must fall between start_date and end_date, and the
            // current time between start_time and end_time parsed as Hms.
            return AppTime.IsDateInRange(this.start_date, this.end_date)
                  && AppTime.IsTimeInRange(new Hms(this.start_time), new Hms(this.end_time));
        }

        public bool CanLump()
        {
            // Bulk opening needs lump_num of at least 2; a value of 1 or 0 means single draws
            // only.
            return 1 < this.lump_num;
        }

        public bool ShowExpiry()
        {
            return this.show_expiry == ShowExpiryYes;
        }

        public System.DateTime GetExpiryDate()
        {
            return this.end_date;
        }

        public GashaType GetGashaType()
        {
            return GashaType.Box;
        }

        public SceneLabel GetGashaAnimeScene()
        {
            return SceneLabel.GashaBoxPlay;
        }

        public long GetGashaID()
        {
            return this.id;
        }

        #endregion

        #region BoxGasha

        public bool CanLot(UI.Module.Gasha.GashaKeyType keyType, bool checkLump = false)
        {
            // For a bulk draw, a finite box and a finite key each need a count of at least 2, not
            // of lump_num; with lump_num 10, a nonzero box_id and 1 box held, the result is false.
            if(checkLump)
            {
                if (!CanLump() || (!IsInfinityBox() && GetBoxNum() < 2) || (!IsInfinityKey(keyType) && GetKeyNum(keyType) < 2))
                {
                    return false;
                }
            }
            // The single-draw check then applies in both modes: a box and a key must each be
            // either owned or unlimited.
            return HasBox() && HasKey(keyType);
        }

        public int GetBoxNum()
        {
            UserItem item;

            // Returns 0 both when no user record exists and when the record holds 0.
            if (UserData.Item.TryGetById(this.box_id, out item))
            {
                return item.count;
            }

            return 0;
        }

        public bool HasBox()
        {
            return IsInfinityBox() || 0 < GetBoxNum();
        }

        public int GetKeyNum(UI.Module.Gasha.GashaKeyType type)
        {
            UserItem item;

            if (UserData.Item.TryGetById(GetKeyId(type), out item))
            {
                return item.count;
            }

            return 0;
        }

        public bool IsInvalidKey(UI.Module.Gasha.GashaKeyType type)
        {
            // Returns true when the master item table has an entry for this key's ID.
            return null != Data.Item.GetByKey(GetKeyId(type));
        }

        public bool HasKey(UI.Module.Gasha.GashaKeyType type)
        {
            return IsInfinityKey(type) || 0 < GetKeyNum(type);
        }

        public bool IsInfinityKey(UI.Module.Gasha.GashaKeyType type)
        {
            // A key ID of 0 means the draw needs no key; the -1 returned for an unknown key type
            // is not 0, so that type is treated as a finite key.
            return GetKeyId(type) == 0;
        }

        public bool IsInfinityBox()
        {
            return this.box_id == 0;
        }

        public string GetKeyName(UI.Module.Gasha.GashaKeyType type)
        {
            Item item = Data.Item.GetByKey(GetKeyId(type));
            if(item != null)
            {
                return item.name;
            }
            else
            {
                // Empty string when the key ID has no master item.
                return string.Empty;
            }
        }

        public Item GetKeyItem(UI.Module.Gasha.GashaKeyType type)
        {
            return Data.Item.GetByKey(GetKeyId(type));
        }

        protected int GetKeyId(UI.Module.Gasha.GashaKeyType type)
        {
            switch (type)
            {
                case UI.Module.Gasha.GashaKeyType.Gold:
                    return this.gold_key_id;
                case UI.Module.Gasha.GashaKeyType.Silver:
                    return this.silver_key_id;
                case UI.Module.Gasha.GashaKeyType.Bronze:
                    return this.bronze_key_id;
                default:
                    UnityEngine.Debug.LogErrorFormat("invalid KeyType : {0}", type.ToString());
                    // -1 marks an unknown key type, and callers then use -1 as the item ID.
                    return -1;
            }
        }

        #endregion
    }
}
