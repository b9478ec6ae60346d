/*
 * Five lowercase string constants naming item icons; the values are all lowercase while the member
 * names are PascalCase.
 */
namespace App
{
	/// <summary>
	/// アイテムのConst値を格納する
	/// アトラスの移動の可能性があるのでSpritePathとは分けている
	/// </summary>
	/// <remarks>
	/// staticを使用しないものはこのパターンには含めない
	/// </remarks>
	public struct ItemIconNames
	{
		public const string FriendPoint		= "friendpoint";
		public const string JusticePoint	= "justicepoint";
		public const string RushStone		= "rushstone";
		public const string Exp				= "exp";
		public const string Medal			= "medal";
	}
}
