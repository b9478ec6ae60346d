/*
 * Draws the creation limits of an ICreate's recipe: a title chosen by recipe kind, a counter for
 * each daily, weekly, monthly and total limit the recipe has, and the start and end of its
 * availability period when it has one. Each counter shows the history count against the recipe's
 * limit. Hidden counters and period texts are not redrawn, so they keep their earlier text.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Parts
{
	public class ItemCreateLimit : MonoBehaviour
	{
		[SerializeField]
		private ItemCreateLimitCounter		day;
		[SerializeField]
		private ItemCreateLimitCounter		week;
		[SerializeField]
		private ItemCreateLimitCounter		month;
		[SerializeField]
		private ItemCreateLimitCounter		total;
		[SerializeField]
		private GameObject totalUnlimited;
		[SerializeField]
		private Text exchangeNumTitle;
		[SerializeField]
		private GameObject	TermTexts;
		[SerializeField]
		private Text		TermTextFromDate;
		[SerializeField]
		private Text		TermTextFromTime;
		[SerializeField]
		private Text		TermTextToDate;
		[SerializeField]
		private Text		TermTextToTime;
		[SerializeField]
		private GameObject	NoTermTexts;

		public void Draw (ICreate data)
		{
			RecipeBase recipe = data.GetRecipe();

			// 交換or作成のタイトル
			string create_type = "ITEM_CREATE_AVAILIABLE_TITLE";
			// Only item recipes whose IsNormal is false use the exchange title; every other recipe
			// keeps the default title.
			ItemRecipe item_recipe = recipe as ItemRecipe;
			if(null != item_recipe)	// アイテム
			{
				if (!item_recipe.IsNormal ())
				{	// 期間限定だったら「交換可能数」
					create_type = "ITEM_EACHANGE_AVAILIABLE_TITLE";
				}
			}
			exchangeNumTitle.text = Singleton<LocaleTextManager>.Instance.GetText(create_type);

			// 制限表示
			day.gameObject.SetActive(recipe.HasDailyLimit());
			week.gameObject.SetActive(recipe.HasWeeklyLimit());
			month.gameObject.SetActive(recipe.HasMonthlyLimit());
			if(recipe.HasDailyLimit())
			{
				day.Draw( data.GetHistoryDailyCount(), recipe.limit_day );
			}
			if(recipe.HasWeeklyLimit())
			{
				week.Draw( data.GetHistoryWeeklyCount(), recipe.limit_week );
			}
			if(recipe.HasMonthlyLimit())
			{
				month.Draw( data.GetHistoryMonthlyCount(), recipe.limit_month );
			}

			bool isHasTotalLimit = recipe.HasTotalLimit();
			total.gameObject.SetActive(isHasTotalLimit);
			// The unlimited marker is shown exactly when the total counter is hidden.
			totalUnlimited.gameObject.SetActive(!isHasTotalLimit);
			if(isHasTotalLimit)
			{
				total.Draw( data.GetHistoryTotalCount(), recipe.limit_total );
			}

			// 利用可能期間表示
			bool isHasSessionLimit = recipe.HasSessionLimit();
			TermTexts.SetActive(isHasSessionLimit);
			NoTermTexts.SetActive(!isHasSessionLimit);
			if(isHasSessionLimit)
			{
				// yyyy/M/d leaves month and day unpadded, while HH:mm gives zero-padded 24-hour
				// time.
				TermTextFromDate	.text = recipe.StartDate.ToString("yyyy/M/d");
				TermTextFromTime	.text = recipe.StartDate.ToString("HH:mm");
				TermTextToDate		.text = recipe.EndDate  .ToString("yyyy/M/d");
				TermTextToTime		.text = recipe.EndDate  .ToString("HH:mm");
			}

		}
	}
}
