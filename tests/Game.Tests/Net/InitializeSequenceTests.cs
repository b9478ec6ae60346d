using System.Collections.Generic;
using App.Util;
using Xunit;
using Seq = InitializeSequence.Sequence;

namespace Game.Tests.Net
{
	public class InitializeSequenceTests
	{
		[Fact]
		public void BootCheckAndUserLoadAreAnsweredByTheServer()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			Sollevik.SollevikNative.Reset();
			Sollevik.Service.Initialize();
			// 7 is set on the server so that Versions.Master equal to 7 after the run shows the
			// value came from the server's reply.
			server.MasterVersion = 7;

			var sequence = InitializeSequence.Instance;
			sequence.Init();
			var steps = new List<Seq> { Seq.MaintenanceCheck, Seq.AuthBridge, Seq.AuthApp, Seq.BootCheck, Seq.MasterVersionCheck, Seq.CreateUser, Seq.LoadUser };
			Assert.True(NetTestServer.Run(sequence.ExecuteSequences(steps)));

			Assert.False(sequence.IsError);
			Assert.Equal(7, Versions.Master);
			var held = server.FindUser(UserData.OwnUser.uid);
			Assert.NotNull(held);
			Assert.Equal(held.Guid, UserData.OwnUser.guid);
		}

		[Fact]
		public void AMasterTableThatFailsPutsTheSequenceInError()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			var sequence = InitializeSequence.Instance;
			sequence.Init();
			// In a maintenance the server refuses the tables.
			server.Maintenance = true;
			try { Assert.True(NetTestServer.Run(sequence.ExecuteSequences(new List<Seq> { Seq.LoadMaster }))); }
			finally { server.Maintenance = false; }
			// Both flags are read before Init is called again, so the next Init cannot change what
			// is asserted.
			bool tableFailed = sequence.HasLoadMasterError(), failed = sequence.IsError;
			// The error held stays on the sequence, which the next boot in this process reuses.
			sequence.Init();

			Assert.True(tableFailed);
			Assert.True(failed);
		}
	}
}
