/*
 * Currency units, with NONE as 0 and ISO 4217 codes for the rest.
 */
namespace Util
{
	// 使用通貨単位
	public enum UseCurrencyUnit
	{
		NONE	= 0,
		JPY		= 1,
		USD		= 2,
		CNY		= 3,
		KRW		= 4,
		HKD		= 5,
		TWD		= 6,
	}
}
