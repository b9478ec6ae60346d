using App.Model;

namespace UI.Module.Battle
{
    /// <summary>
    /// 戦闘報酬モデル
    /// DBモデルと情報が異なるため、拡張時はパーツ共通化したい部分の要素をマージしてモデルとして提供する
    /// </summary>
    public class BattleReward : ModelBase
    {
		//報酬1件
        public Reward reward = null;

        //表示用
        public bool isBox = false;	//true:報酬宝箱BOXサイズで表示 false:通常サイズ
    }
}
