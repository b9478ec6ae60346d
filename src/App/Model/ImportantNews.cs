/*
 * Pairs a news id with its importance level.
 */
namespace App.Model
{
	public class ImportantNews : ModelBase
	{
		public int news_id;
		public int importance;
	}
}
