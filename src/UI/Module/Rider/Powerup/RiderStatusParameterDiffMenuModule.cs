/*
 * Shows the base unit's status beside the values it would reach after the planned enhancement.
 * UpdateView reloads the base unit only when its id changes, picks the action button from the
 * package state, and then calls UpdateEstimate. When the enhance is ready, UpdateEstimate fills
 * the enhanced texts, colours, rank icons and emblems and switches to the diff level view;
 * otherwise it clears them. baseUnitIdCache carries the last shown base between calls.
 */
using System.Collections.Generic;
using App.Model.UnitUpdate.Enhance;
using UI.Parts.Unit.Enhance.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Rider.Powerup
{
	public class RiderStatusParameterDiffMenuModule : Common.RiderStatusMenuModule
	{
		[SerializeField] protected GameObject levelViewCommon;
		[SerializeField] protected GameObject levelViewDiff;
		[SerializeField] protected Text levelCurrentDiff;
		[SerializeField] protected Text levelCurrentEnhanced;
		[SerializeField] protected EnhanceRankIcons rankIconEnhanced;
		[SerializeField] protected Text hpEnhanced;
		[SerializeField] protected Text attackEnhanced;
		[SerializeField] protected Text defenseEnhanced;
		[SerializeField] protected Text attackSpeedEnhanced;
		[SerializeField] protected Text moveSpeedEnhanced;
		[SerializeField] protected Text ciriticalRateEnhanced;
		[SerializeField] protected Text concurrentAttackEnhanced;
		[SerializeField] protected Text specialSkillLevelEnhanced;
		[SerializeField] protected Text specialSkillLevelEnhancedEx;
		[SerializeField] protected List<GameObject> specialSkillEnhancedIcons;
		[SerializeField] protected List<Image> enhancedParamBGImages;
		[SerializeField] protected List<GameObject> arrowObjects;

		/// <summary>
		/// -1 means no base unit is shown.
		/// </summary>
		protected int baseUnitIdCache = -1;

		public void UpdateView(Enhance enhance, RiderPowerupPackage.eState state)
		{
			if(enhance.HasBase()) {
				// Example: with a cache of 5 and a base id of 5, nothing is reloaded; with a base
				// id of 8, SetUnit and ShowStatus run and the cache becomes 8.
				int baseIdOld = baseUnitIdCache;
				baseUnitIdCache = enhance.GetBaseUnitId();
				if (baseIdOld != baseUnitIdCache) {
					SetUnit (enhance.GetBase (), false);
					ShowStatus (enhance.GetBase ());
				}
				// The select-base state offers Detail; later states offer Change to pick another base.
				var type = state == RiderPowerupPackage.eState.SelectBase ? ButtonType.Detail : ButtonType.Change;
				SetButtonType (type);
			} else {
				// With no base the view is emptied, the button hidden and the cache reset, so the
				// next base chosen always reloads.
				SetEmpty(string.Empty);
				SetButtonType (ButtonType.None);
				this.baseUnitIdCache = -1;
			}
			// Runs on every call, even when the base is unchanged, so the estimate follows changes
			// to the materials.
			UpdateEstimate (enhance);
		}

		public override void UpdateStatus(App.Model.UserRider unit)
		{
			base.UpdateStatus(unit);
			// Any status refresh clears the enhanced columns; UpdateEstimate has to run again to
			// show them.
			UnsetEnhancedParams ();
		}

		public void UnsetEnhancedParams ()
		{
			levelCurrentDiff.text = string.Empty;
			levelCurrentEnhanced.text = string.Empty;
			hpEnhanced.text = string.Empty;
			attackEnhanced.text = string.Empty;
			defenseEnhanced.text = string.Empty;
			moveSpeedEnhanced.text = string.Empty;
			specialSkillLevelEnhanced.text = string.Empty;
			specialSkillLevelEnhancedEx.text = string.Empty;
			rankIconEnhanced.HideRanks();
			SwitchEnhancedParamBgImages (false);
			UpdateLevelView (false);
		}

		public void UpdateEstimate(Enhance enhance)
		{
			if (enhance.IsReady ()) {
				var e = enhance.GetEstimate ();
				// Copies the current level so the diff view shows current and enhanced levels side
				// by side.
				levelCurrentDiff.text = levelCurrent.text;
				levelCurrentEnhanced.text = e.GetEnhancedLevel ().ToString ();
				hpEnhanced.text = e.GetEnhancedHp ().ToString ();
				attackEnhanced.text = e.GetEnhancedAttack ().ToString ();
				moveSpeedEnhanced.text = e.GetEnhancedMoveSpeed().ToString();

				// Both special skill texts are cleared first, so at most one is filled below.
				// Without a special skill both stay empty; below its max the rate text is shown;
				// at max the Ex text shows the limit-break label if the estimate allows it,
				// otherwise the max label.
				specialSkillLevelEnhanced.text = string.Empty;
				specialSkillLevelEnhancedEx.text = string.Empty;
				if(enhance.GetBase().HasSpecialSkill()) {
					if(enhance.GetBase().IsSpecialSkillMax()) {
						if(e.CanSpecialLimitBreak()) {
							specialSkillLevelEnhancedEx.text = Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL_LIMIT_BREAK");
						}
						else {
							specialSkillLevelEnhancedEx.text = Singleton<LocaleTextManager>.Instance.GetText("UNIT_PARAM_MAX");
						}
					}
					else {
						specialSkillLevelEnhanced.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL_RATE"), e.GetSpecialSkillUpRate());
					}
				}
				// Colours are derived by comparing texts, so this must follow the text assignments
				// above.
				UpdateParamsTextColors();
				rankIconEnhanced.SetRanks (enhance.GetBase().rank, e.GetEnhancedRank());
				emblemIcons.UpdateView (e.GetEnhancedEmblems(), enhance.GetBase().unit.GetEmblemSlotCategories());
				SwitchEnhancedParamBgImages (true);
				UpdateLevelView (true);
			} else {
				// When not ready, the emblems fall back to the base's current emblems, if a base
				// exists.
				if (enhance.HasBase()) emblemIcons.UpdateView(enhance.GetBase());
				UnsetEnhancedParams ();
			}
		}

		protected void UpdateLevelView(bool isDiff)
		{
			// Exactly one of the two level views is active at a time.
			levelViewCommon.SetActive(!isDiff);
			levelViewDiff.SetActive(isDiff);
		}

		protected void UpdateParamsTextColors()
		{
			// An enhanced value turns yellow when it is non-empty and differs from the current
			// one: hp "120" against "135" is yellow, "120" against "120" or empty is white.
			levelCurrentEnhanced.color = GetEnhancedTextColor(levelCurrent, levelCurrentEnhanced);
			hpEnhanced.color = GetEnhancedTextColor(hp, hpEnhanced);
			attackEnhanced.color = GetEnhancedTextColor(attack, attackEnhanced);
			defenseEnhanced.color = GetEnhancedTextColor(defense, defenseEnhanced);
			moveSpeedEnhanced.color = GetEnhancedTextColor(moveSpeed, moveSpeedEnhanced);
			string maxText = Singleton<LocaleTextManager>.Instance.GetText("UNIT_PARAM_MAX");
			// The rate formatted with 0 is the unchanged baseline; any other rate text, including
			// an empty one, counts as changed.
			string rateDefault = string.Format(Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL_RATE"), 0);
			var rateText = specialSkillLevelEnhanced.text;
			var maxText_ = specialSkillLevelEnhancedEx.text;
			specialSkillLevelEnhanced.color = GetEnhancedTextColor(rateText != rateDefault);
			// Yellow only when the Ex text is the max label; the limit-break label or an empty
			// text is red.
			specialSkillLevelEnhancedEx.color = maxText == maxText_ ? Color.yellow : Color.red;
		}

		protected void SwitchEnhancedParamBgImages(bool isActive) {
			foreach(var bg in enhancedParamBGImages) {
				bg.enabled = isActive;
			}
			foreach(var arrow in arrowObjects) {
				arrow.SetActive(isActive);
			}
			foreach(var icon in specialSkillEnhancedIcons) {
				// Special skill arrows and icons appear only when the current unit has a special
				// skill.
				icon.SetActive(isActive && unit != null && unit.HasSpecialSkill());
			}
		}

		protected Color GetEnhancedTextColor(Text baseText, Text enhancedText)
		{
			bool update = !string.IsNullOrEmpty(enhancedText.text) && baseText.text != enhancedText.text;
			return GetEnhancedTextColor(update);
		}

		protected Color GetEnhancedTextColor(bool isUpdate)
		{
			return isUpdate ? Color.yellow : Color.white;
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
	}
}
