/*
 * Character book entry record with display dates and unit attributes; its one method rewrites the
 * spaces in the description for rich-text display.
 */
using System;

namespace App.Model
{
    [Serializable]
    public class BookUnit : ModelBase
    {
        public long unit_id;
        public int priority;
        public bool required;
        public string start_date;
        public string end_date;

        public string name;
        public string description;

        public int series_id;
        public int rarity;
        public int attribute;
        public int battle_style;
        public int battle_style_ex;
        public int deck_cost;

        /// <summary>
        /// Both dates are converted from the string fields by the ToDateTime extension on every
        /// access, not stored.
        /// </summary>
        public DateTime StartDate { get { return start_date.ToDateTime(); } }
        public DateTime EndDate { get { return end_date.ToDateTime(); } }

        /// <summary>
        /// <para>ディスクリプションの半角スペースを${backColorHexadecimal}の色の全角スペースに置き換える</para>
        /// <para>※サーバ側のキャラブックはすべて半角を使用しているのだが全角、半角を混同させたいため、</para>
        /// <para>Description に設定されている文字列を変えずこの関数でディスクリプションを変更して要望を満たすことにした</para>
        /// </summary>
        /// <param name="backColorHexadecimal">前の背景色の16進数</param>
        /// <returns>置き換えを行った文字列</returns>
        public string GetDescriptionReplaceHarfSpace(string backColorHexadecimal = "333333")
        {
            // Each ASCII space becomes an underscore wrapped in a color tag: "a b" with the
            // default gives "a<color=#333333>_</color>b". A null description throws here.
            string convertingDescription = description.Replace(" ", string.Format("<color=#{0}>_</color>", backColorHexadecimal));
            return convertingDescription;
        }
    }
}
