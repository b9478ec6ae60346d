/*
 * Draws one emblem slot of the enhance popup: the emblem's icon plus a level.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;
using App.Model;

namespace UI.Parts
{
	public class EmblemEnhanceMat : Controller
	{
		[SerializeField]
		private IconContent iconContent;
		
		[SerializeField]
		private Text levelText;
		
		[SerializeField]
		private GameObject improper;
		
		public void Draw(Emblem emblem, UserEmblem userEmblem)
		{
			iconContent.SetIconContent(emblem);
			
			// A null userEmblem means no material: the level shows 1 and the improper object, if
			// assigned, is shown.
			if (userEmblem != null)
			{
				levelText.text = userEmblem.level.ToString();
			}
			else
			{
				levelText.text = "1";
			}
			
			if (improper != null)
			{
				if (userEmblem == null)
				{
					improper.SetActive(true);
				}
				else
				{
					improper.SetActive(false);
				}
			}
		}
	}
}
