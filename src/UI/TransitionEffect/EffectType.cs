/*
 * Screen transition effect kinds, from None at 0 to TelevisionEnd at 5.
 */
namespace UI.TransitionEffect
{
	/// <summary>
	/// 画面遷移エフェクトの種類
	/// </summary>
	public enum EffectType
	{
		None			= 0,
		Fade			= 1,
		Wipe			= 2,
		Noise			= 3,
		TelevisionStart	= 4,
		TelevisionEnd	= 5,
	}
}
