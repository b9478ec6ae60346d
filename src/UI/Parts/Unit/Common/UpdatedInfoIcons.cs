using UnityEngine;
using UnityEngine.UI;
using App.Model.UnitUpdate;

namespace UI.Parts.Unit.Common
{
/// <summary>
/// Shows one icon for each stat an update raised. Awake hides every icon, and UpdateView turns each
/// one on from the update's checks.
/// </summary>
public class UpdatedInfoIcons : Controller
{
	[SerializeField] protected Image level;
	[SerializeField] protected Image rank;
	[SerializeField] protected Image hp;
	[SerializeField] protected Image attack;
	[SerializeField] protected Image moveSpeed;
	[SerializeField] protected Image specialSkill;

	protected override void Awake() {
		base.Awake();
		level.gameObject.SetActive(false);
		rank.gameObject.SetActive(false);
		hp.gameObject.SetActive(false);
		attack.gameObject.SetActive(false);
		moveSpeed.gameObject.SetActive(false);
		specialSkill.gameObject.SetActive(false);
	}

	public void UpdateView(UpdateBase updateData)
	{
		level.gameObject.SetActive(updateData.IsLevelUp());
		rank.gameObject.SetActive(updateData.IsRankUp());
		hp.gameObject.SetActive(updateData.IsHpUp());
		attack.gameObject.SetActive(updateData.IsAttackUp());
		moveSpeed.gameObject.SetActive(updateData.IsMoveSpeedUp());
		// The special-skill icon covers two cases: the skill was raised, or its limit was broken.
		specialSkill.gameObject.SetActive(updateData.IsSpecialSkillUp() || updateData.IsSpecialSkillLimitBreak());
	}
}
}
