using System;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// 必殺技を実行するキャラクター用インターフェイス
	/// </summary>
	public interface IBattleSpecialSkillCharacter
	{
		// 実行
		bool Execute( IBattleSpecialSkillContext context, Action<Action> callback );

		// 演出生成
		BattleEffectSpecialBase Create( IBattleSpecialSkillContext context );

		// サブキャラクターを使用するかどうか
		bool IsUseSubCharacters( IBattleSpecialSkillContext context );

		// キャラクターへ変換
		Character ToCharacter( IBattleSpecialSkillContext context );

		// 完了通知
		void OnCompleted( IBattleSpecialSkillContext context );
	}
}
