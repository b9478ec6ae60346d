/*
 * Tags for binary JSON node types, numbered 1 to 7, none at 0.
 */
namespace com.adjust.sdk
{
	public enum JSONBinaryTag
	{
		Array		= 1,
		Class		= 2,
		Value		= 3,
		IntValue	= 4,
		DoubleValue	= 5,
		BoolValue	= 6,
		FloatValue	= 7,
	}
}
