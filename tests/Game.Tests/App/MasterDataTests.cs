using System;
using System.Collections.Generic;
using App.Model;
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

	/// <summary>
	/// A constant key may hold several rows: the one read is the in-session row (its date window,
	/// and its time window if any, hold now) with the lowest priority; with none in session the
	/// caller's default is returned.
	/// </summary>
	public class ConstantRuleTests
	{
		private static Constant Row(long id, string key, string value, int priority, string start, string end)
		{
			return new Constant { id = id, key = key, value = value, type = Constant.TypeInt, priority = priority, start_date = start, end_date = end };
		}

		public ConstantRuleTests()
		{
			NetTestServer.ResetEngine();
			string past = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss");
			string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
			string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
			Data.Constant.InitFromArray(new[] {
				Row(1, "user_item_max", "100", 0, past, yesterday),
				Row(2, "user_item_max", "300", 2, past, tomorrow),
				Row(3, "user_item_max", "200", 1, past, null),
				Row(4, "user_coin_max", "50", 0, past, yesterday) });
		}

		[Fact]
		public void InSessionRowWithTheLowestPriorityIsRead()
		{
			// Row 1 ended yesterday; row 3 has no end and outranks row 2.
			Assert.Equal(200, Data.Constant.GetIntValue(Constant.ItemMax));
			Assert.Equal(2, Data.Constant.GetListByKey(Constant.ItemMax).Count);
		}

		[Fact]
		public void KeyWithNoRowInSessionGivesTheDefault()
		{
			Assert.False(Data.Constant.IsExist(Constant.CoinMax));
			Assert.Equal(7, Data.Constant.GetIntValue(Constant.CoinMax, 7));
		}
	}
}
