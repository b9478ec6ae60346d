using System.Linq;

namespace App.Model
{
	/// <summary>
	/// サーバーのモデル上はログインボーナスのリストも含まれる。
	/// </summary>
	public class LoginBonus : ModelBase
	{
		public int              id;
		public int              type;
        public int              login_num;
        public string           title;
        public string           step_text;
        public LoginBonusRewards[]  login_bonus_rewards;

        public enum Type
        {
            Start       = 1, // スタート
            Monthly     = 2, // 月ごと
            Event       = 3, // イベント
            SpecialDay  = 4, // 特別日
        }       
	}

	/// <summary>
	/// サーバーのモデル上は報酬を受け取ったかどうか（is_received）も判断する必要あり。
	/// </summary>
	public class LoginBonusRewards : ModelBase
	{
		public int								login_num;
		public Reward[]							rewards;
		public bool          					is_received;


        /// <summary>
        /// 指定ログイン日数より前で、まだ受け取っていないものか
        /// </summary>
        /// <param name="login_num"></param>
        /// <returns></returns>
        public bool IsOld(int login_num)
        {
            // True only for an earlier login day whose reward is still unclaimed; the current day
            // and claimed days are never old.
            return this.login_num < login_num && !this.is_received;
        }


        /// <summary>
        /// 該当報酬のもらえる個数（報酬種類が石、枚、APのみ）
        /// </summary>
        /// <returns></returns>
        public int GetRewardCount(int index = 0)
        {
            // A missing rewards array or an index past its end yields null here, so the count
            // falls back to 0.
            var reward = GetReward(index);
            if (reward != null)
            {
                // Only coin (stone), item and AP rewards report a count; every other reward type reports 0
                // even when count is set.
                switch ((Receivable.Type)reward.type)
                {
                    case Receivable.Type.Coin:
                    case Receivable.Type.Item:
                    case Receivable.Type.Ap:
                        return reward.count;
                    default:
                        break;
                }
            }
            return 0;
        }
        public Reward GetReward(int index = 0)
        {
            // ElementAtOrDefault returns null instead of throwing for a negative or out-of-range
            // index.
            if (rewards != null)
                return rewards.ElementAtOrDefault(index);
            return null;
        }
	}
}
