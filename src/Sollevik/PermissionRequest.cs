namespace Sollevik
{
	/// <summary>
	/// One device permission and whether it is granted.
	/// </summary>
	public class PermissionRequest
	{
		public PermissionRequest ()
		{
		}

		public PermissionRequest (Permission permission, bool result)
		{
			this.permission = permission;
			this.result = result;
		}

		[JsonFx.JsonName("permission")]
		public Permission permission;

		[JsonFx.JsonName("result")]
		public bool result;
	}
}
