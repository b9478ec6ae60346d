/*
 * Names of sprite sets; in all four constants the string value is identical to the member name.
 */
namespace App
{
	/// <summary>
	/// SimpleSpritePacker_Setのスプライトセット名を格納する
	/// </summary>
	/// <remarks>
	/// staticを使用しないものはこのパターンには含めない
	/// </remarks>
	public struct SpritesetNames
	{
		public const string Emblem	= "Emblem";
		public const string ItemFrame	= "ItemFrame";
		public const string UnitRarity = "UnitRarity";
		public const string UnitFrameAttribute = "UnitFrameAttribute";
	}
}
