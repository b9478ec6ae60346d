namespace Sollevik
{
	/// <summary>
	/// A friend link between the account and another user.
	/// </summary>
	public class Friend : Model
	{
		public Friend ()
		{
		}

		[JsonFx.JsonName("guid")]
		public string Guid { get; set; }

		[JsonFx.JsonName("friend_id")]
		public string FriendId { get; set; }

		[JsonFx.JsonName("nickname")]
		public string Nickname { get; set; }

		[JsonFx.JsonName("status")]
		public string Status { get; set; }
	}
}
