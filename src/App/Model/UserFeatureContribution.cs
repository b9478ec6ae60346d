namespace App.Model
{
    /// <summary>
    /// GVG攻略ランキング情報
    /// </summary>
    public class UserFeatureContribution : ModelBase
    {
        // プレイヤーID
        public int uid;
        // プレイヤー名
        public string nickname;
        // 与ダメ
        public int damage;
    }
}
