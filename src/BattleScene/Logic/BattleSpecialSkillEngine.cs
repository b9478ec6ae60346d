using System;
using System.Collections.Generic;
using BattleScene.UI;

namespace BattleScene.Logic
{
	/// <summary>
	/// 必殺技演出エンジン: plays the queued special skills one after another. It is the context
	/// each skill and its effect read; a skill's hit action runs when its effect completes, then
	/// the next queued skill starts, and the completion callback is called after the last one.
	/// </summary>
	public class BattleSpecialSkillEngine : IBattleSpecialSkillContext
	{
		private class Entry
		{
			public readonly IBattleSpecialSkillCharacter character;
			public readonly bool isTransform;

			public Entry(IBattleSpecialSkillCharacter character, bool isTransform)
			{
				this.character = character;
				this.isTransform = isTransform;
			}
		}

		private readonly Action<IBattleSpecialSkillContext> onCompleted;
		private readonly List<Entry> queue = new List<Entry>();
		private Entry current;
		private bool isEffectPlaying;

		public bool IsResumed { get; private set; }
		public bool IsClickedBackKey { get; private set; }
		public bool IsFinal { get { return queue.Count == 0; } }
		public bool IsSkipCutIn { get; private set; }
		public bool IsSkipAll { get; private set; }

		public BattleSpecialSkillEngine(Action<IBattleSpecialSkillContext> onCompleted)
		{
			this.onCompleted = onCompleted;
		}

		public void Reset()
		{
			queue.Clear();
			current = null;
			isEffectPlaying = false;
			IsResumed = false;
			IsClickedBackKey = false;
			IsSkipCutIn = false;
			IsSkipAll = false;
		}

		public void AddSpecialSkill(IBattleSpecialSkillCharacter character, bool isTransform)
		{
			queue.Add(new Entry(character, isTransform));
		}

		/// <summary>
		/// Starts the queue. With nothing that can run, completion is reported at once.
		/// </summary>
		public void Execute()
		{
			ExecuteNext();
		}

		private void ExecuteNext()
		{
			while (queue.Count > 0)
			{
				current = queue[0];
				queue.RemoveAt(0);

				// Only a transforming entry shows its cut-in; a skip lasts for the one skill.
				IsSkipCutIn = !current.isTransform;
				IsSkipAll = false;

				if (current.character.Execute(this, OnExecuteCallback))
				{
					return;
				}
			}

			current = null;
			if (onCompleted != null)
			{
				onCompleted(this);
			}
		}

		/// <summary>
		/// Called by the skill when its effect completes: the hit is applied, the character is
		/// told it finished, and the next skill starts.
		/// </summary>
		private void OnExecuteCallback(Action action)
		{
			if (action != null)
			{
				action();
			}
			if (current != null)
			{
				current.character.OnCompleted(this);
			}
			ExecuteNext();
		}

		public void SkipEffect()
		{
			IsSkipAll = true;
		}

		public void Resume()
		{
			IsResumed = true;
		}

		public void OnClickBackKey()
		{
			IsClickedBackKey = true;
		}

		public BattleEffectSpecialBase CreateEffect()
		{
			return current.character.Create(this);
		}

		/// <summary>
		/// The characters still queued after the current one appear as its supporters.
		/// </summary>
		public Character[] GetSubCharacters()
		{
			if (current == null || !current.character.IsUseSubCharacters(this))
			{
				return new Character[0];
			}
			var subs = new List<Character>();
			foreach (var entry in queue)
			{
				var character = entry.character.ToCharacter(this);
				if (character != null)
				{
					subs.Add(character);
				}
			}
			return subs.ToArray();
		}

		/// <summary>
		/// The fade runs on battle-independent time, so it also ends while the game is stopped.
		/// </summary>
		public void FadeOut(float fadeTime, Action callback)
		{
			BattleManager.NonStopTimeWaitCoroutine(callback, fadeTime);
		}

		public void NotifyEffectCompleted()
		{
			isEffectPlaying = false;
		}

		public void NotifyEffectStarted()
		{
			isEffectPlaying = true;
		}
	}
}
