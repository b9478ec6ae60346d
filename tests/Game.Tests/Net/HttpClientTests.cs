using System.Linq;
using App.Service;
using Xunit;

namespace Game.Tests.Net
{
	public class HttpClientTests
	{
		[Fact]
		public void RequestCarriesTheCommonParametersAndTheReplyParsesIntoItsResponseType()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			// Maintenance is switched off in finally because this server is shared by every test
			// in the run.
			server.Maintenance = true;
			try
			{
				var service = new MaintenanceService();
				Assert.True(NetTestServer.Run(service.RequestCheck()));

				var request = server.Requests.Last(r => r.Path == "maintenance/check");
				Assert.Equal("POST", request.Method);
				Assert.Equal(App.Util.Platform.GetPlatform(), request.Form["_pf"]);
				Assert.True(long.Parse(request.Form["_token"]) > 0);
				Assert.Equal(App.Util.Versions.App, request.Headers["X-App-Version"]);
				Assert.StartsWith("_ss=", request.Headers["Cookie"]);

				Assert.NotNull(service.ResponseCheck);
				Assert.False(service.ResponseCheck.IsError);
				Assert.True(service.ResponseCheck.d);
			}
			finally
			{
				server.Maintenance = false;
			}
		}
	}
}
