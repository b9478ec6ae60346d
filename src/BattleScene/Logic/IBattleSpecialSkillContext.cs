/*
 * State of a special skill in progress: flags report resume, back-key, final and skip status, and
 * methods drive effect creation, skipping, fade-out and start and completion notices.
 */
using System;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// 必殺技実行中の状態用インターフェイス
	/// </summary>
	public interface IBattleSpecialSkillContext
	{
		bool IsResumed { get; }
		bool IsClickedBackKey { get; }
		bool IsFinal { get; }
		bool IsSkipCutIn { get; }
		bool IsSkipAll { get; }

		// 演出スキップ
		void SkipEffect();

		// 再開
		void Resume();

		// バックキー押下
		void OnClickBackKey();

		// 演出生成
		BattleEffectSpecialBase CreateEffect();

		// サブキャラクター取得
		Character[] GetSubCharacters();

		// フェードアウト
		void FadeOut( float fadeTime, Action callback );

		// 演出完了通知
		void NotifyEffectCompleted();

		// 演出開始通知
		void NotifyEffectStarted();
	}
}
