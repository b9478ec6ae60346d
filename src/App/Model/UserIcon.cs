/*
 * Holds an icon id and ins_date plus four UI state flags, which the constructor sets to false.
 */
using System;

namespace App.Model
{
    public class UserIcon : ModelBase
    {
        /// <summary>
        /// ユーザーアイコンのナビ表示状態
        /// </summary>
        public bool IsNew {get;set;}

        /// <summary>
        /// デフォルトセット状態
        /// </summary>
        public bool IsSet {get;set;}

        /// <summary>
        /// 所持状態
        /// </summary>
        public bool IsOwn {get;set;}

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool IsSelected {get;set;}

        public int icon_id;
        public DateTime ins_date;

        public UserIcon()
        {
            IsNew = false;
            IsSet = false;
            IsOwn = false;
            IsSelected = false;
        }
    }
}
