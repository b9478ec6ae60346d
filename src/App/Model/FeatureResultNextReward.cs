namespace App.Model
{
    /// <summary>
    /// フィーチャーウィンドウで使用する、次報酬情報を格納する。
    /// </summary>
    public class FeatureResultNextReward:ModelBase
    {
        /// <summary>
        /// 次報酬に必要なポイント数。
        /// </summary>
        public int ep;

        /// <summary>
        /// 報酬情報。
        /// </summary>
        public Reward reward;
    }
}
