namespace App.Model
{
    /// <summary>
    /// 推奨値補正
    /// クエストの推奨レベル計算式に使用
    /// </summary>
	public class RecommandCoefficient : ModelBase
	{

		/// <summary>
		/// Each field is a correction applied to one stat in the recommended level formula.
		/// </summary>
		public int				hp; // HP(体力）補正
		public int				attack; // ATK(攻撃）補正
		public int				attack_cool_time; // ATK 間隔(攻撃間隔）補正
		public int				defense; // DEF攻撃（防御力）補正
		public int				move_speed; // 速度(移動速度)補正
	}
}
