/*
 * Popup that lists a rider's special skill, leader ability, ability and secondary skill.
 * UpdateView takes a UserRider from the hashtable's "Unit" key and fills each title and detail
 * pair. Where the rider lacks an entry, it writes the localized NONE text and an empty detail.
 * Showing the popup slides the window from its start position to its stored position over 0.3
 * seconds.
 */
using System.Collections;
using App.Model;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Common
{
	public class UnitAbilitiesPopup : PopupBase
	{
		[SerializeField]
		private Text specialSkillLabel;
		[SerializeField]
		private Text specialSkillTitle;
		[SerializeField]
		private Text specialSkillDetail;
		[SerializeField]
		private Text specialSkillEvolutionDetail;
		[SerializeField]
		private Text leaderAbilityTitle;
		[SerializeField]
		private Text leaderAbilityDetail;
		[SerializeField]
		private Text abilityTitle;
		[SerializeField]
		private Text abilityDetail;
		[SerializeField]
		private Text secondarySkillTitle;
		[SerializeField]
		private Text secondarySkillDetail;
		[SerializeField]
		private GameObject leaderAbilityObj;

		protected override void OnStartShow ()
		{
			base.OnStartShow ();

			// 画面サイズ取った後なので明示的に大きさを変えているコンポーネントを設定する
			contentTopRect.sizeDelta = originWindowSize;
		}

		/// <summary>
		/// Only x and y come from animationStartPos, and z keeps its current value. The coroutine
		/// waits the same 0.3 seconds as the tween.
		/// </summary>
		protected override IEnumerator ShowAnimation ()
		{
			// 初期位置へ移動
			contentTop.transform.localPosition = new Vector3 (animationStartPos.x, animationStartPos.y, contentTop.transform.localPosition.z);

			// アニメーション
			iTween.MoveTo (contentTop, iTween.Hash (
				"x", originWindowPos.x,
				"y", originWindowPos.y,
				"time", 0.3f,
				"isAnchors", true));
			yield return new WaitForSeconds (0.3f);
		}

		public override void UpdateView (Hashtable datas)
		{
			// The leader ability block is shown or hidden from a constant that defaults to false.
			// This happens before the parameter checks, so it is applied even when no rider is
			// passed.
			bool isShowLeaderAbility = App.Data.Constant.GetBoolValue ("unit_show_leader_ability", false);
			leaderAbilityObj.SetActive (isShowLeaderAbility);

			if (datas == null || !datas.ContainsKey ("Unit")) {
				Debug.LogWarning ("param not exist");
				return;
			}

			UserRider data = datas ["Unit"] as UserRider;
			// A value under "Unit" that is not a UserRider also ends up here.
			if (data == null) {
				Debug.LogWarning ("param not exist");
				return;
			}
			// The label is the localized SPECIALSKILL text followed by the rider's limit-break
			// label.
			specialSkillLabel.text = Singleton<LocaleTextManager>.Instance.GetText ("SPECIALSKILL") + data.GetSpecialSkillLimitBreakLabel ();
			if (data.HasSpecialSkill ()) {
				SpecialSkill skill = data.GetSpecialSkill ();
				// A skill named Slash at level 3 shows as "Slash Lv.3".
				specialSkillTitle.text = string.Format ("{0} Lv.{1}", skill.name, skill.level);
				specialSkillDetail.text = skill.description;
			} else {
				specialSkillTitle.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
				specialSkillDetail.text = string.Empty;
			}

			if (data.HasSpecialSkillEvolution ()) {
				SpecialSkill skill = data.GetSpecialSkillEvolution ();
				// The evolution text is shown as an addition to the skill, with a plus sign in
				// front.
				specialSkillEvolutionDetail.text = "+" + skill.description;
			} else {
				specialSkillEvolutionDetail.text = string.Empty;
			}

			if (data.unit.HasLeaderAbility ()) {
				Ability ability = data.unit.GetLeaderAbility ();
				// Any "#n" markers are removed from the name before it is shown.
				leaderAbilityTitle.text = ability.name.Replace ("#n", string.Empty);
				leaderAbilityDetail.text = ability.description;
			} else {
				leaderAbilityTitle.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
				leaderAbilityDetail.text = string.Empty;
			}

			if (data.unit.HasAbility ()) {
				Ability ability = data.unit.GetAbility ();
				abilityTitle.text = ability.name.Replace ("#n", string.Empty);
				// Only the ability description goes through GetReplacedDescription, here with the
				// argument 1; the other entries use the raw description.
				abilityDetail.text = ability.GetReplacedDescription (1);
			} else {
				abilityTitle.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
				abilityDetail.text = string.Empty;
			}

			if (data.unit.HasSecondarySkill ()) {
				Ability ability = data.unit.GetSecondarySkill ();
				secondarySkillTitle.text = ability.name.Replace ("#n", string.Empty);
				secondarySkillDetail.text = ability.description;
			} else {
				secondarySkillTitle.text = Singleton<LocaleTextManager>.Instance.GetText ("NONE");
				secondarySkillDetail.text = string.Empty;
			}
		}
	}
}
