/*
 * Creates a coin purchase with nothing paid and checks that only the error callback has fired,
 * with INVALID_RECEIPT, by the time Create returns.
 */
using Sollevik;
using Xunit;

namespace Game.Tests.Net
{
	public class PurchaseTests
	{
		[Fact]
		public void BillingRefusesAPurchaseThatWasNotPaid()
		{
			NetTestServer.ResetEngine();
			SollevikNative.Reset();
			Service.Initialize();

			CurrencyInfo receipt = null;
			Error error = null;
			Service.GetService<IPurchaseService>().Create("coin_001", r => receipt = r, e => error = e);

			Assert.Null(receipt);
			Assert.NotNull(error);
			Assert.Equal(Error.INVALID_RECEIPT, error.Code);
		}
	}
}
