/*
 * Shows which enhancement icons apply to an Enhance result. Awake hides the six stat icons, and
 * UpdateView sets each one from the matching flag. The skill icon covers both a skill up and a
 * limit break, and emblem images are matched to emblems by position.
 */
using System.Collections.Generic;
using App.Model.UnitUpdate.Enhance;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Unit.Enhance.Icon
{
	public class EnhancedInfoIcons : Controller
	{
		[SerializeField]
		protected Image level;

		[SerializeField]
		protected Image rank;

		[SerializeField]
		protected Image hp;

		[SerializeField]
		protected Image attack;

		[SerializeField]
		protected Image moveSpeed;

		[SerializeField]
		protected Image specialSkill;

		[SerializeField]
		protected List<Image> emblems;

		protected override void Awake()
		{
			base.Awake();
			// The emblem images are not hidden here; they are set only by UpdateView.
			level.gameObject.SetActive(false);
			rank.gameObject.SetActive(false);
			hp.gameObject.SetActive(false);
			attack.gameObject.SetActive(false);
			moveSpeed.gameObject.SetActive(false);
			specialSkill.gameObject.SetActive(false);
		}

		public void UpdateView(App.Model.UnitUpdate.Enhance.Enhance enhance)
		{
			level.gameObject.SetActive(enhance.IsLevelUp());
			rank.gameObject.SetActive(enhance.IsRankUp());
			hp.gameObject.SetActive(enhance.IsHpUp());
			attack.gameObject.SetActive(enhance.IsAttackUp());
			moveSpeed.gameObject.SetActive(enhance.IsMoveSpeedUp());
			specialSkill.gameObject.SetActive(enhance.IsSpecialSkillUp() || enhance.IsSpecialSkillLimitBreak());
			// Emblem numbers start at 1: the first image asks IsEmblemUpdated(1), the second asks
			// 2, and so on through the list.
			int num = 1;
			foreach (Image emblem in emblems)
			{
				emblem.gameObject.SetActive(enhance.IsEmblemUpdated(num));
				num++;
			}
		}
	}
}
