/*
 * Fills a two-section detail popup for a rider: the special skill with its level, then the unit's
 * ability. A missing "Unit" entry, or one that is not a UserRider, only logs a warning and leaves
 * the texts unchanged. A section with nothing to show gets the localized "NONE" title and an empty
 * body.
 */
using System.Collections;
using UnityEngine;
using App.Model;

namespace UI.Module.Rider.Common
{
	public class UnitDetailPopupDouble : UI.Module.Common.DetailPopupDouble
	{
		public UnitDetailPopupDouble() : base() {}
		
		protected override void SetupText(Hashtable datas)
		{
			if (datas == null || !datas.ContainsKey("Unit"))
			{
				Debug.LogWarning("param not exist");
				return;
			}
			UserRider userRider = datas["Unit"] as UserRider;
			if (userRider == null)
			{
				Debug.LogWarning("param not exist");
				return;
			}
			
			string title, contentTitle, contentBody, abilityTitle, contentTitle2, contentBody2;
			
			title = Singleton<LocaleTextManager>.Instance.GetText("SPECIALSKILL");
			if (userRider.HasSpecialSkill())
			{
				SpecialSkill s = userRider.GetSpecialSkill();
				// For example, a skill named "Blaze" at level 3 gives "Blaze Lv.3".
				contentTitle = string.Format ("{0} Lv.{1}", s.name, s.level);
				contentBody = s.description;
			}
			else
			{
				contentTitle = Singleton<LocaleTextManager>.Instance.GetText("NONE");
				contentBody = string.Empty;
			}
			abilityTitle = Singleton<LocaleTextManager>.Instance.GetText("ABILITY");
			
			if (userRider.unit.HasAbility())
			{
				contentTitle2 = userRider.unit.GetAbility().name;
				contentBody2 = userRider.unit.GetAbility().GetReplacedDescription(1);
			}
			else
			{
				contentTitle2 = Singleton<LocaleTextManager>.Instance.GetText("NONE");
				contentBody2 = string.Empty;
			}
			
			SetTitle(title);
			contentTitleText.text = contentTitle;
			contentText.text = contentBody;
			title2.text = abilityTitle;
			// Only the ability title has "#n" removed, so "Guard#n" shows as "Guard".
			contentTitleText2.text = contentTitle2.Replace("#n", string.Empty);
			contentText2.text = contentBody2;
		}
	}
}
