using System.Collections.Generic;
using App.Service;
using Game.Tests.Net;
using Xunit;
using Data = App.Data;

namespace Game.Tests.AppLayer
{
	/// <summary>
	/// Master tables as the game loads them: MasterService asks the server (master/loadall/&lt;table&gt;),
	/// the JSON reply is read into the models and handed to the table's InitFromArray, and the game
	/// reads the rows back through App.Data.
	/// </summary>
	public class MasterDataTests
	{
		private static Dictionary<string, object> Detail(long id, int level)
		{
			return new Dictionary<string, object> { { "id", id }, { "level", level }, { "type", 1 }, { "value_1", level * 10 } };
		}

		[Fact]
		public void AbilityTablesFromTheServersJsonAreReadBackThroughAppData()
		{
			var server = NetTestServer.Server;
			NetTestServer.ResetEngine();
			server.Masters["ability_detail"] = new List<Dictionary<string, object>> {
				Detail(501, 1), Detail(501, 2), Detail(501, 3), Detail(502, 1), Detail(502, 2) };
			server.Masters["ability"] = new List<Dictionary<string, object>> {
				new Dictionary<string, object> { { "id", 50 }, { "name", "Guard" }, { "description", "cut [d1_1]%" },
					{ "detail_1", 501 }, { "detail_2", 502 }, { "rating", 1.5 } } };

			var master = new MasterService();
			var failed = new List<string>();
			master.onLoadError = (table, error) => failed.Add(table);
			Assert.True(NetTestServer.Run(master.RequestLoadAbilityDetail()));
			Assert.True(NetTestServer.Run(master.RequestLoadAbility()));

			Assert.Empty(failed);
			var ability = Data.Ability.GetByKey(50);
			Assert.Equal("Guard", ability.name);
			Assert.Equal(502, ability.detail_2);
			Assert.Equal(1.5f, ability.rating);
			Assert.Equal(3, Data.AbilityDetail.GetMaxLevel(501));
			Assert.Equal(2, ability.GetMaxLeveL());
			Assert.Equal("cut 20%", ability.GetReplacedDescription(2));
		}
	}
}
