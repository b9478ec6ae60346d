namespace App.Model
{
    /// <summary>
    /// 巨大レイドクエスト対抗ステージのポップアップ情報の取得したデータ格納クラス
    /// </summary>
    public class FeatureGvgRivalPop : ModelBase
    {

        public int feature_id;  // 対抗ステージID
        public int stage_id;    // 巨大レイドクエストのステージID
        public int count;       // 討伐回数

    }
}
