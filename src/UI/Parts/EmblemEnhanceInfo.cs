/*
 * Draws the level-up preview for an enhancement entry: the base emblem's icon, name, current and
 * next level, the ability text for both levels and the success rate.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;
using App.Model;

namespace UI.Parts
{
	public class EmblemEnhanceInfo : Controller
	{
		[SerializeField]
		private IconContent iconContent;
		
		[SerializeField]
		private Text nameText;
		
		[SerializeField]
		private Text levelText;
		
		[SerializeField]
		private Text beforeLevelText;
		
		[SerializeField]
		private Text afterLevelText;
		
		[SerializeField]
		private Text abilityText;
		
		[SerializeField]
		private Text successRateText;
		
		public void Draw(EmblemEnhance enhance)
		{
			Emblem emblem = enhance.baseUserEmblem.Emblem;
			
			iconContent.SetIconContent(emblem);
			
			levelText.text = enhance.baseUserEmblem.level.ToString();
			nameText.text = emblem.name;
			int afterLv = enhance.baseUserEmblem.level + 1;
			
			beforeLevelText.text = enhance.baseUserEmblem.level.ToString();
			afterLevelText.text = afterLv.ToString();
			
			abilityText.text = string.Format(
				Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_ENHANCE_ABILITY"),
				emblem.GetDescription(enhance.baseUserEmblem.level),
				emblem.GetDescription(afterLv));
			
			EmblemLevel emblemLevel = emblem.EmblemLevel;
			// The rate is the next level's probability; when the boost constant exists, both
			// emblemLevel.boost and the constant's value are added.
			int percent = emblemLevel.GetProbability(afterLv);
			
			Constant constant = App.Data.Constant.GetOneByKey("emblem_enhance_probability_boost");
			if (constant != null)
			{
				percent += emblemLevel.boost + constant.GetInt();
			}
			
			// The sum is divided by 100 and capped at 100, e.g. 4500 shows 45.
			successRateText.text = (Mathf.Min(percent / 100.0f, 100.0f)).ToString();
		}
	}
}
