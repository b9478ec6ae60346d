namespace App.Model
{
    /// <summary>
    /// エネミー戦術指定
    /// </summary>
    public class EnemyStrategy : ModelBase
    {
        public enum TriggerType
        {
            Permanent = 0, // 常時参照
            Hp = 1, // 敵のHP割合
            DisplayTime = 2, // 出現後の指定時間の経過
            TimeSinceAppearance = 3, // 出現からの経過時間
            TimeSinceBattleRush = 4, // ターン進行からの経過時間
        }

        public enum TriggerOperator
        {
            Equal, // 一致
            Above, // 以上
            Following, // 迄
            More, // より多く
            Less, // より少なく
        }

        public int id;
        public int sequence; // 優先順
        /// <summary>
        /// Holds a TriggerType value stored as int.
        /// </summary>
        public int trigger_type; // 発動条件
        /// <summary>
        /// Holds a TriggerOperator value stored as int.
        /// </summary>
        public int trigger_operator;  // 発動条件の値比較
        public long trigger_value; // 比較する数値
        public int enemy_tactic_id;
    }
}
