using App.Core;
using App.Error.Action;
using App.Service;
using Xunit;

namespace Game.Tests.Net
{
	public class ServerErrorTests
	{
		[Fact]
		public void ServerErrorCodeBecomesTheErrorActionItNames()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			var common = HttpClient.CoroutineCommonResponseSequence;
			HttpClient.CoroutineCommonResponseSequence = null;
			try
			{
				// Without the API session cookie the server refuses user/load: 401, back to title.
				var client = new HttpClient<CommonResponse>("user/load");
				Assert.True(NetTestServer.Run(EnumerateExecute(client)));

				Assert.True(client.response.isError);
				Assert.True(client.GetResult().IsError);
				var error = new AppError(client.response);
				Assert.Equal(ErrorCode.Unauthorized, error.code);
				Assert.Equal(ErrorActionType.Title, error.actionType);
				Assert.IsType<ActionGotoTitle>(ErrorActionFactory.Create(error.actionType));
			}
			finally
			{
				HttpClient.CoroutineCommonResponseSequence = common;
			}
		}

		[Fact]
		public void AnErrorFromAKnownCodeNumberKeepsThatCode()
		{
			// The code as a number, as an error handler's OnErrorRoutine builds it: 408, a request's timeout.
			var error = new AppError(408, "", ErrorActionType.Return);
			Assert.Equal(ErrorCode.RequestTimeout, error.code);
		}

		private static System.Collections.IEnumerator EnumerateExecute(HttpClient client)
		{
			yield return client.Execute(null, false, false);
		}
	}
}
