/*
 * Effects keyed by AbilityDetail.EffectId and played in start, loop and end phases; start and end
 * expose a completion check and a length, the loop phase only a length.
 */
using App.Model;

namespace BattleScene.UI
{
	public interface IBattleEffectModelBuf
	{
		void Create( AbilityDetail.EffectId id );

		void PlayStartEffect( AbilityDetail.EffectId id );
		bool IsStartEffectCompleted( AbilityDetail.EffectId id );
		float StartEffectLength( AbilityDetail.EffectId id );

		void PlayLoopEffect( AbilityDetail.EffectId id );
		float LoopEffectLength( AbilityDetail.EffectId id );

		void PlayEndEffect( AbilityDetail.EffectId id );
		bool IsEndEffectCompleted( AbilityDetail.EffectId id );
		float EndEffectLength( AbilityDetail.EffectId id );

		void SetVisible( AbilityDetail.EffectId id, bool bVisible );

		// 内部効果破棄要求
		void Release( AbilityDetail.EffectId id );

	}
}
