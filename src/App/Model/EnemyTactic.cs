/*
 * Describes one step of an enemy's action program: which motion runs, how long to wait, and
 * whether a cut-in and a special-action gauge appear.
 */
namespace App.Model
{
    /// <summary>
    /// エネミー行動プログラム
    /// </summary>
    public class EnemyTactic : ModelBase
    {
        public enum MotionType
        {
            None,
            Attack1,    // ロード1人目
            Attack2,    // ロード2人目
            Attack3,    // ロード3人目
            SpecialAttack,
        }
        public int id;
        public int sequence; // 優先順
        public int special_action_id;	// 参照しているスペシャルアクションのid
        public int motion_type;	// 実行するモーション
        public int trigger_wait;    // モーション発動までの待機時間
        public int notice_effect_play_time;    // モーション開始からスペシャルアクションのエフェクトが再生されるまでの時間
        public int is_play_cut_in;    // スペシャルアクション発動時にカットインを再生するか
        public int gauge_display_flag;    // スペシャルアクションゲージの表示する

        public bool IsPlayCutIn()
        {
            // Any nonzero value enables the cut-in, so 2 means true here.
            return is_play_cut_in == 0 ? false : true;
        }

        public bool IsDisplaySpActionGauge()
        {
            // Only exactly 1 shows the gauge, so a value of 2 means false here, unlike
            // IsPlayCutIn.
            return gauge_display_flag == 1;
        }
    }
}
