namespace App.Model
{
    /// <summary>
    /// Guild join settings; both constants equal 1 but compare against different fields.
    /// </summary>
    public class GuildCondition : ModelBase
    {
        /// <summary>
        /// :招待・申請条件2：独自スタイル(できれば無課金プレイヤー専用の称号とか)
        /// </summary>
        public const int TYPE_STYLE = 1;

        /// <summary>
        /// The condition categories by name, for GuildConditionData's type argument.
        /// </summary>
        public static class GuildConditionCategoryID
        {
            public const int Style = TYPE_STYLE;
        }

        /// <summary>
        /// :Join不申請ON
        /// </summary>
        public const int JOIN_FREE_ON = 1;

        /// <summary>
        /// Compare type with TYPE_STYLE and is_free_join with JOIN_FREE_ON.
        /// </summary>
        public int id;
        public int type;
        public int is_free_join;
        public string description;
    }
}
