namespace App.Model
{
    /// <summary>
    ///オート戦により発動する特殊行動に使用するパラメータを取り扱うクラス
    /// </summary>
    public class BattleStyleEx : ModelBase
    {
        /// <summary>
        /// Effect and sound names are stored as strings and read by whatever plays them.
        /// </summary>
        public long id;                                //BattleStyleExデータ取得キー
        public string extra_action_effect;     //オート戦により発動する特殊行動 発動時再生エフェクト情報
        public string extra_action_se;         //オート戦により発動する特殊行動 発動時再生SE
    }

}
