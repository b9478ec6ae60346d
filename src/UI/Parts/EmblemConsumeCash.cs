/*
 * Shows a cash cost, the current cash and the balance after paying, drawing that balance white
 * when HasEnoughCash is true and in a warning colour otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
	public class EmblemConsumeCash : Controller
	{
		[SerializeField]
		private Text consumeCostText;
		
		[SerializeField]
		private Text beforeCashText;
		
		[SerializeField]
		private Text afterCashText;
		
		public void Draw(int cost)
		{
			consumeCostText.text = cost.ToString();
			
			beforeCashText.text = UserData.OwnUser.cash.ToString();
			// Shown even when negative, e.g. 100 cash and a cost of 150 show -50.
			afterCashText.text = (UserData.OwnUser.cash - cost).ToString();
			if(UserData.OwnUser.HasEnoughCash(cost))
			{
				afterCashText.color = new Color(1.0f, 1.0f, 1.0f);
			}
			else
			{
				afterCashText.color = new Color(1.0f, 0.2627451f, 0.14117648f); // #ff4324ff
			}
		}
	}
}
