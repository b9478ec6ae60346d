using System;
using App.Model;
using Game.Tests.Net;
using Xunit;
using Data = App.Data;

namespace Game.Tests.AppLayer
{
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
