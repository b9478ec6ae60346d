using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tapping the rider model shown in rider details makes it play one of its actions, picked at
/// random; the model goes back to idling on its own afterwards (its Animator's transitions).
/// </summary>
public class UIRider3DModel_RandomActionEventHandler
	: MonoBehaviour
	, IEventSystemHandler
	, IPointerClickHandler
{
	private GameObject outputTarget;

	/// <summary>
	/// The rider model's action states (the battle model's state names).
	/// </summary>
	public string[] actionStates;

	public UIRider3DModel_RandomActionEventHandler()
	{
		actionStates = new string[] { "attack_1", "specialAttack", "pose" };
	}

	public void SetOutputTarget(GameObject target)
	{
		outputTarget = target;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (outputTarget == null || actionStates.Length == 0)
		{
			return;
		}
		var animator = outputTarget.GetComponentInChildren<Animator>();
		if (animator == null)
		{
			return;
		}
		animator.Play(actionStates[Random.Range(0, actionStates.Length)], 0, 0f);
	}
}
