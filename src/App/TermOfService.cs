namespace App
{
	/// <summary>
	/// 同意した利用規約の数
	/// </summary>
	public struct TermOfService
	{
		/// <summary>
		/// Number of terms the user must have agreed to.
		/// </summary>
		public const int TermNo = 1;
	}
}
