/*
 * Brings a user to the signed-in state (bridge, cert, user create, guest upgrade), then calls
 * HousingService.RequestList outside NetTestServer.Run. The reply comes back at once, parsed for
 * that uid.
 */
using System.Linq;
using App;
using App.Core;
using App.Service;
using Xunit;

namespace Game.Tests.Net
{
	public class HousingServiceTests
	{
		[Fact]
		public void BlockingRequestReturnsTheParsedReplyForTheSignedInUser()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			Sollevik.SollevikNative.Reset();
			Sollevik.Service.Initialize();

			var auth = new AuthService();
			var bridge = new CoroutineResponse<AuthResponse>();
			Assert.True(NetTestServer.Run(auth.AuthBridge(bridge)));
			var cert = new CoroutineResponse<CertResponse>();
			Assert.True(NetTestServer.Run(auth.AuthAppServer(bridge.Value.session.SessionId, cert)));
			Cert.SetCertInfo(cert.Value);
			var users = new UserService();
			Assert.True(NetTestServer.Run(users.RequestCreate()));
			Assert.True(Cert.GuestUpgrade(users.CreateUserUid));

			// No coroutine is run here, so the reply must already be parsed when RequestList
			// returns.
			ResponseHousingList result = new HousingService().RequestList(users.CreateUserUid);

			Assert.NotNull(result);
			Assert.False(result.IsError);
			Assert.Equal(users.CreateUserUid, result.uid);
			var request = server.Requests.Last(r => r.Path == "housing/list");
			// The cookie must carry the API session that SetCertInfo stored above, and _pf the
			// platform name.
			Assert.Equal("_ss=" + Cert.ApiSessionId, request.Headers["Cookie"]);
			Assert.Equal(App.Util.Platform.GetPlatform(), request.Form["_pf"]);
		}
	}
}
