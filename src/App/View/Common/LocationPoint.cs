namespace App.View.Common
{
	/// <summary>
	/// エフェクト位置の対象とするカテゴリ種別
	/// </summary>
	public enum LocationCategory
	{
		// 不明
		unknown = 0,
		// マップ
		map		= 1,
		// キャラクター
		character = 2,
	}

	/// <summary>
    /// エフェクト位置指定するなら使います。
    /// </summary>
	public enum LocationType
	{
		/// <summary>
		/// none is 0 and all is 9; all stands for every location in one batch rather than a single
		/// point.
		/// </summary>
		none			= 0,
		effect_root		= 1,
		effect_head_top	= 2,
		effect_head_front	= 3,
		effect_spine	= 4,
		effect_spine_center	= 5,
		effect_breath	= 6,
		effect_scale	= 7,
		shadow			= 8,		// 影
		all				= 9,		// 全て(一括処理用)
	}

	/// <summary>
    /// エフェクト位置指定するなら使います。
    /// </summary>
	public enum MapLocationType
	{
		/// <summary>
		/// Positions on the map, as opposed to positions on a character.
		/// </summary>
		none				= 0,		// なし
		effect_all_player	= 1,		// プレイヤー
		effect_all_enemy	= 2,		// エネミー
		effect_all_center	= 3,		// 中心
	}
}
