namespace App.Model
{
	/// <summary>
	/// Pairs a user item with the count of it to use.
	/// </summary>
	public class ItemMat : ModelBase
	{
		/// <summary>
		/// ユーザーアイテム
		/// </summary>
		public UserItem userItem;

		/// <summary>
		/// アイテム数
		/// </summary>
		public int count;
	}
}
