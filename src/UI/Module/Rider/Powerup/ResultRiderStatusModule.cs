/*
 * Shows a rider's status after a power-up, adding the special skill title and level, the leader
 * ability and the ability name to the common status view. Detail buttons open ability and emblem
 * popups that are created on first click, reused on later clicks, and destroyed once hiding
 * finishes. Closing runs the optional callback and then hides the module.
 */
using System.Collections;
using UnityEngine;
using UI.Module.Common;
using UI.Module.Rider.Common;
using UI.Module.Base;
using UnityEngine.UI;
using UI.Module.Rider.Emblem;
using UI.Module.Common.Popup;

namespace UI.Module.Rider.Powerup
{
	public class ResultRiderStatusModule : AbstractRiderStatusModule
	{

		// スキル欄
		[SerializeField] protected Text abilitySkillNameText;
		[SerializeField] protected Text specialSkillTitleText;
		[SerializeField] protected Text specialSkillNameText;
		[SerializeField] protected Text leaderAbilityNameText;
		[SerializeField] protected GameObject leaderAbilityObj;
		// 閉じるボタン
		[SerializeField] protected Button closeButton;

		protected UnitAbilitiesPopup abilitiesPopup;
		protected UnitEmblemDetailPopup emblemPopup;

		public UnityEngine.Events.UnityAction closeButtonCallback { private get; set; }

		/// <summary>
		/// ステータスの更新
		/// </summary>
		/// <param name="unit"></param>
		public override void UpdateStatus (App.Model.UserRider unit)
		{
			base.UpdateStatus (unit);

			// 特技の更新
			var title = Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL");
			// With a special skill the title is the localized "SPECIALSKILL" text, followed by the
			// formatted level text and the limit-break label; without one, the title stands alone
			// and the name shows the "NONE" text.
			if (unit.HasSpecialSkill ()) {
				title += string.Format (Singleton<LocaleTextManager>.Instance.GetText ("SPECIALSKILL_LEVEL"), unit.special_skill_level);
				title += unit.GetSpecialSkillLimitBreakLabel ();
				specialSkillTitleText.text = title;
				specialSkillNameText.text = unit.GetSpecialSkill ().name;
			} else {
				specialSkillTitleText.text = title;
				specialSkillNameText.text = Singleton<LocaleTextManager>.Instance.GetText("NONE");
			}

			// リーダースキル更新
			bool showLeaderAbility = App.Data.Constant.GetBoolValue("unit_show_leader_ability", false);
			// Visibility comes from a constant that defaults to false; the leader ability text
			// below is filled in either way.
			leaderAbilityObj.SetActive(showLeaderAbility);
			if (unit.unit.HasLeaderAbility()) {
				// "#n" in ability names marks a line break and is turned into a newline for
				// display.
				leaderAbilityNameText.text = unit.unit.GetLeaderAbility().name.Replace("#n", "\n");
			}
			else {
				leaderAbilityNameText.text = Singleton<LocaleTextManager>.Instance.GetText("NONE");
			}

			// アビリティの更新
			if (unit.unit.HasAbility()) {
				abilitySkillNameText.text = unit.unit.GetAbility().name.Replace("#n","\n");
			}
			else {
				abilitySkillNameText.text = Singleton<LocaleTextManager>.Instance.GetText("NONE");
			}
			
		}

		/// <summary>
		/// アビリティポップアップ表示ボタンのクリックイベント
		/// </summary>
		public void OnClickAbilitiesDetailButton ()
		{
			// Created once and kept until OnFinishHide destroys it.
			if (abilitiesPopup == null) {
				abilitiesPopup = ModuleFactory.CreateModule<UnitAbilitiesPopup>();
			}

			var title = Singleton<LocaleTextManager>.Instance.GetText ("SPECIALSKILL");
			var param = new Hashtable ();
			// The popup reads the rider under the "Unit" key, and its title reuses the special
			// skill text.
			param.Add ("Unit", unit);
			Singleton<SceneManager>.Instance.AddPopup (abilitiesPopup, title, null, param);
		}

		/// <summary>
		/// エンブレムポップアップ表示ボタンのクリックイベント
		/// </summary>
		public void OnClickEmblemDetailButton()
		{
			// Without a rider or its unit data, no popup opens.
			if ((unit == null) || (unit.unit == null)) {
				return;
			}

			if (emblemPopup == null) {
				emblemPopup = ModuleFactory.CreateModule<UnitEmblemDetailPopup>();
			}

			var param = new Hashtable ();
			// The popup receives the rider's emblems under the "Emblems" key.
			param.Add ("Emblems", unit.GetEmblems());
			Singleton<SceneManager>.Instance.AddPopup (emblemPopup, param);
		}

		/// <summary>
		/// アビリティ詳細ボタンのクリックイベント
		/// </summary>
		public void OnClickDetailSkil()
		{
			ShowAbilityPopup ();
		}

		/// <summary>
		/// 特技詳細ボタンのクリックイベント
		/// </summary>
		public void OnClickDetailSepcialSkil()
		{
			ShowSpecialSkillPopup ();
		}

		/// <summary>
		/// 閉じるボタンのクリックイベント
		/// </summary>
		public void OnClickClose ()
		{

			// The callback runs before Hide, so it sees the module still visible.
			if (closeButtonCallback != null) {
				closeButtonCallback ();
			}

			this.Hide ();
		}

		public void SwitchActiveButton (bool isActive)
		{
			closeButton.interactable = isActive;
		}

		protected override void OnFinishHide ()
		{
			// Each popup is torn down by its own Destroy, then its GameObject is destroyed and the
			// field cleared, so the next click builds a fresh popup.
			if (abilitiesPopup != null) {
				abilitiesPopup.Destroy ();
				Object.Destroy (abilitiesPopup.gameObject);
				abilitiesPopup = null;
			}
			if (emblemPopup != null) {
				emblemPopup.Destroy ();
				Object.Destroy (emblemPopup.gameObject);
				emblemPopup = null;
			}
			base.OnFinishHide ();
		}
	}
}
