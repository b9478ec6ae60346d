using System.Linq;
using App;
using App.Core;
using App.Service;
using Xunit;

namespace Game.Tests.Net
{
	public class AuthServiceTests
	{
		[Fact]
		public void RenewedCertAsksTheServerToDropTheOldApiSession()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			Sollevik.SollevikNative.Reset();
			Sollevik.Service.Initialize();

			var auth = new AuthService();
			var bridge = new CoroutineResponse<AuthResponse>();
			Assert.True(NetTestServer.Run(auth.AuthBridge(bridge)));
			Assert.True(auth.IsLogin);
			string sessionId = bridge.Value.session.SessionId;

			var first = new CoroutineResponse<CertResponse>();
			Assert.True(NetTestServer.Run(auth.AuthAppServer(sessionId, first)));
			Assert.False(first.Value.IsError);
			Cert.SetCertInfo(first.Value);
			// The old id is read after SetCertInfo, so it is the session the renewal must name for
			// dropping.
			string oldSession = Cert.ApiSessionId;

			var renewed = new CoroutineResponse<CertResponse>();
			Assert.True(NetTestServer.Run(auth.AuthAppServer(sessionId, renewed, true)));

			var request = server.Requests.Last(r => r.Path == "cert/index");
			Assert.Equal(sessionId, request.Form["session_id"]);
			Assert.Equal("delete_" + oldSession, request.Form["_ss"]);
			Assert.False(renewed.Value.IsError);
			Assert.NotEqual(oldSession, renewed.Value.api_session_id);
		}
	}
}
