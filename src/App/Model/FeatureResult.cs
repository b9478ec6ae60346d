using System.Collections.Generic;

namespace App.Model
{
    /// <summary>
    /// フィーチャー結果を格納する。
    /// </summary>
    public class FeatureResult : ModelBase
    {
        /// <summary>
        /// 獲得ポイント値。
        /// </summary>
        public int gain_ep;

        /// <summary>
        /// 次報酬までのポイント値・獲得報酬。
        /// </summary>
        public FeatureResultNextReward[] next_rewards;

        public List<int> ep_list;
    }
}
