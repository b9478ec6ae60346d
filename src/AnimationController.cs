using UnityEngine;

/// <summary>
/// Drives the Animator on the same GameObject by trigger, bool and float parameters, and reports
/// each state the Animator enters (Start) and leaves (End) to AnimationCallback. The play speed
/// is the Animator's speed.
/// </summary>
public class AnimationController : MonoBehaviour
{
	public enum AnimationEventType
	{
		Start,
		End,
	}

	public delegate void OnAnimationCallback(AnimatorStateInfo stateInfo, AnimationEventType eventType, float length);

	public OnAnimationCallback AnimationCallback;

	private Animator animator;
	private AnimatorStateInfo currentState;
	private bool hasState;

	private Animator GetAnimator()
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		return animator;
	}

	void Update()
	{
		var anim = GetAnimator();
		if (anim == null)
		{
			return;
		}
		var state = anim.GetCurrentAnimatorStateInfo(0);
		if (!hasState || state.fullPathHash != currentState.fullPathHash)
		{
			var prev = currentState;
			bool hadState = hasState;
			currentState = state;
			hasState = true;
			if (AnimationCallback != null)
			{
				if (hadState)
				{
					AnimationCallback(prev, AnimationEventType.End, prev.length);
				}
				AnimationCallback(state, AnimationEventType.Start, state.length);
			}
		}
	}

	public void SetTrigger(string name)
	{
		var anim = GetAnimator();
		if (anim != null) anim.SetTrigger(name);
	}

	public void ResetTrigger(string name)
	{
		var anim = GetAnimator();
		if (anim != null) anim.ResetTrigger(name);
	}

	public void SetBool(string name, bool value)
	{
		var anim = GetAnimator();
		if (anim != null) anim.SetBool(name, value);
	}

	public void SetFloat(string name, float value)
	{
		var anim = GetAnimator();
		if (anim != null) anim.SetFloat(name, value);
	}

	public void Play(string stateName)
	{
		var anim = GetAnimator();
		if (anim != null) anim.Play(stateName);
	}

	public void SetPlaySpeed(float speed)
	{
		var anim = GetAnimator();
		if (anim != null) anim.speed = speed;
	}

	public bool IsPlayAnim(string stateName)
	{
		var anim = GetAnimator();
		return anim != null && anim.GetCurrentAnimatorStateInfo(0).IsName(stateName);
	}

	public float GetAnimationLength()
	{
		var anim = GetAnimator();
		return anim != null ? anim.GetCurrentAnimatorStateInfo(0).length : 0f;
	}

	/// <summary>
	/// Puts clip in place of the clip named name, through an override controller made on first
	/// use.
	/// </summary>
	public void ReplacementAnimationClip(string name, AnimationClip clip)
	{
		var anim = GetAnimator();
		if (anim == null)
		{
			return;
		}
		var overrideController = anim.runtimeAnimatorController as AnimatorOverrideController;
		if (overrideController == null)
		{
			overrideController = new AnimatorOverrideController(anim.runtimeAnimatorController);
			anim.runtimeAnimatorController = overrideController;
		}
		overrideController[name] = clip;
	}
}
