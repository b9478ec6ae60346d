using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.UI
{
	/// <summary>
	/// Animation of a battle model. A request plays its Animator state by trigger and "_bool"
	/// flag (the names the effect-model animation uses too) unless a higher-priority state is
	/// still playing. The request is told Start on the next update, with the state's length, and
	/// End once that length of battle time has passed; looping states (idle, move, stun) end only
	/// when replaced, and a replaced request is told Cancel.
	/// </summary>
	public class BattleModelAnim
	{
		public enum AnimationType
		{
			Idle,
			Move,
			StepBack,
			Attack,
			Attack1 = Attack,
			Attack2,
			Attack3,
			Special,
			Damage,
			Critical,
			Defence,
			Pose,
			Defeat,
			Stun,
		}

		public enum AnimationEventType
		{
			Start,
			End,
			Cancel,
		}

		public delegate void OnAnimCallback(AnimationType type, AnimationEventType eventType, float length);

		public interface IAnimEffect
		{
			void Play();
		}

		/// <summary>
		/// Indexed by AnimationType; the names of the Animator states, triggers and flags.
		/// </summary>
		private static readonly string[] AnimationName =
		{
			"idling",
			"move",
			"stepBack",
			"attack_1",
			"attack_2",
			"attack_3",
			"specialAttack",
			"damage",
			"criticalDamage",
			"defence",
			"pose",
			"defeat",
			"stun",
		};

		private const string boolPostfix = "_bool";
		private const float DefaultLength = 1f;
		private const int MaxAttackVariation = 3;

		private class Execute
		{
			public readonly AnimationType type;
			public readonly int priority;
			public OnAnimCallback action;
			public bool started;
			public float remain;

			public Execute(AnimationType type, int priority, OnAnimCallback action)
			{
				this.type = type;
				this.priority = priority;
				this.action = action;
			}

			public void Notify(AnimationEventType eventType, float length)
			{
				if (action != null)
				{
					var a = action;
					if (eventType != AnimationEventType.Start)
					{
						action = null;
					}
					a(type, eventType, length);
				}
			}
		}

		private readonly GameObject viewObj;
		private readonly Animator animator;
		private readonly Dictionary<AnimationType, List<IAnimEffect>> effects = new Dictionary<AnimationType, List<IAnimEffect>>();
		private Execute execute;

		public int AttackVariation { get; private set; }
		public int AttackAnimIndex { get; set; }

		public BattleModelAnim(GameObject viewObj)
		{
			this.viewObj = viewObj;
			this.animator = viewObj != null ? viewObj.GetComponent<Animator>() : null;

			AttackVariation = 1;
			if (animator != null)
			{
				for (int i = 1; i < MaxAttackVariation; i++)
				{
					if (!animator.HasState(0, Animator.StringToHash(AnimationName[(int)AnimationType.Attack + i])))
					{
						break;
					}
					AttackVariation = i + 1;
				}
			}
			SetState(AnimationType.Idle, 0, null);
		}

		public void AddEffect(AnimationType type, IAnimEffect effect)
		{
			List<IAnimEffect> list;
			if (!effects.TryGetValue(type, out list))
			{
				list = new List<IAnimEffect>();
				effects.Add(type, list);
			}
			list.Add(effect);
		}

		/// <summary>
		/// A request below the priority of a state still playing is refused and told Cancel.
		/// </summary>
		public void SetState(AnimationType type, int priority, OnAnimCallback callback)
		{
			if (execute != null && execute.priority > priority && !IsLoop(execute.type))
			{
				if (callback != null)
				{
					callback(type, AnimationEventType.Cancel, 0f);
				}
				return;
			}

			if (execute != null)
			{
				var ex = execute;
				execute = null;
				ex.Notify(AnimationEventType.Cancel, 0f);
			}

			if (type == AnimationType.Attack)
			{
				type = AnimationType.Attack + Mathf.Clamp(AttackAnimIndex, 0, AttackVariation - 1);
			}
			execute = new Execute(type, priority, callback);
			PlayAnimator(type);
		}

		/// <summary>
		/// Back to idle; the current request is dropped without a callback.
		/// </summary>
		public void ResetState()
		{
			execute = null;
			SetState(AnimationType.Idle, 0, null);
		}

		public void Update(float elapsedTime)
		{
			if (execute == null)
			{
				return;
			}
			if (!execute.started)
			{
				execute.started = true;
				execute.remain = GetLength(execute.type);
				PlayEffects(execute.type);
				execute.Notify(AnimationEventType.Start, execute.remain);
				return;
			}
			if (IsLoop(execute.type))
			{
				return;
			}
			execute.remain -= elapsedTime;
			if (execute.remain <= 0f)
			{
				var ex = execute;
				execute = null;
				ex.Notify(AnimationEventType.End, 0f);
				if (execute == null)
				{
					SetState(AnimationType.Idle, 0, null);
				}
			}
		}

		public void Destory()
		{
			execute = null;
			effects.Clear();
		}

		private static bool IsLoop(AnimationType type)
		{
			return type == AnimationType.Idle || type == AnimationType.Move || type == AnimationType.Stun;
		}

		private void PlayEffects(AnimationType type)
		{
			List<IAnimEffect> list;
			if (effects.TryGetValue(type, out list))
			{
				foreach (var effect in list)
				{
					effect.Play();
				}
			}
		}

		private float GetLength(AnimationType type)
		{
			if (animator != null)
			{
				var info = animator.GetCurrentAnimatorStateInfo(0);
				if (info.IsName(AnimationName[(int)type]) && info.length > 0f)
				{
					return info.length;
				}
			}
			return DefaultLength;
		}

		private void PlayAnimator(AnimationType type)
		{
			if (animator == null)
			{
				return;
			}
			for (int i = 0; i < AnimationName.Length; i++)
			{
				if (i != (int)AnimationType.Idle)
				{
					animator.SetBool(AnimationName[i] + boolPostfix, false);
				}
				if (i != (int)AnimationType.Move)
				{
					animator.ResetTrigger(AnimationName[i]);
				}
			}
			bool move = type == AnimationType.Move;
			animator.SetFloat("speed", move ? 1f : 0f);
			animator.SetBool(AnimationName[(int)AnimationType.Move] + boolPostfix, move);
			if (!move)
			{
				animator.SetTrigger(AnimationName[(int)type]);
				if (type != AnimationType.Idle)
				{
					animator.SetBool(AnimationName[(int)type] + boolPostfix, true);
				}
			}
		}
	}
}
