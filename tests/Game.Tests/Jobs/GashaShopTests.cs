using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using HostStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
	/// <summary>
	/// The gasha and the shop on one program started from the host and led to My page as a new user
	/// (JobRun). The tests run in the order written (GuildFeatureTests.WrittenOrder), the shop's
	/// first: the box and key it buys are the box draw's, and what it spends leaves the coins short
	/// of the pay gasha's lump draw.
	/// </summary>
	[TestCaseOrderer("Game.Tests.Jobs.GuildFeatureTests+WrittenOrder", "Game.Tests")]
	public class GashaShopTests : IClassFixture<JobRun.AtMyPageFixture>
	{
		const string ShopRows = "Canvas1_PackageMain/Shop/scrollListController/scrollList/scrollRect/m_Content/";
		const string GashaRows = "Canvas1_PackageMain/Gasha/listController/scrollList/scrollRect/m_Content/";
		const string GashaMainButton = "Canvas1_PackageMain/Gasha/gashaMainView/button";

		readonly long uid;

		public GashaShopTests(JobRun.AtMyPageFixture program)
		{
			uid = program.Uid;
		}

		UserState User { get { return HostStart.Server.FindUser(uid); } }

		static string Run(string command) { return JobRun.Run(command); }

		static string Screen() { return Run("screen"); }

		static int Requests(string path, int status = 200) { return JobRun.Requests(path, status); }

		static int Coins(UserState u) { return u.FreeCoin + u.PayCoin; }

		static int ItemCount(UserState u, int itemId)
		{
			var item = u.Items.FirstOrDefault(i => i.ItemId == itemId);
			return item == null ? 0 : item.Count;
		}

		static Dictionary<string, object> Row(string table, string field, object value)
		{
			return HostStart.Server.Masters[table].First(r => Convert.ToString(r[field]) == Convert.ToString(value));
		}

		static string UnitName(object unitId) { return (string)Row("unit", "id", unitId)["name"]; }

		static string HeaderCoins(int coins) { return "HeaderMenu/coinText: text \"" + coins + "\""; }

		/// <summary>From wherever the test before left the program, to the gasha screen by the footer.</summary>
		static void ToGasha()
		{
			if (!Screen().Contains("screen: scene MyPage"))
			{
				Run("tap Canvas3_HeaderFooter/FooterMenu/commandButtonObject/button");
				Run("until MyPage");
			}
			Run("tap Canvas3_HeaderFooter/FooterMenu/gashaButtonObject/button");
			Run("until Gasha");
		}

		/// <summary>A draw's play scene, skipped, then touched again on to the gasha screen and its result.</summary>
		static void PlayThrough(string playPackage, string playScene)
		{
			Run("until " + playScene);
			Run("tap " + playPackage + ".OnClickOverallButton");
			Run("wait 30");
			Run("tap " + playPackage + ".OnClickOverallButton");
			Run("until Gasha");
		}

		/// <summary>
		/// The shop lists the server's items; buying the box and key charges and delivers on the
		/// server; the start-dash rider's buy button is disabled while the coins are short,
		/// as is the BGM's with no medals; the present box's medals buy the BGM, once; a coin purchase goes through the age check to the store's
		/// product list and the billing stand-in's unpaid answer: the error popup, and no coin added.
		/// </summary>
		[Fact]
		public void ShopChargesAndDeliversOnTheServerAndTheCoinStoreStaysUnpaid()
		{
			ToGasha();
			var u = User;
			int coins = Coins(u), units = u.Units.Count, purchases = Requests("shop/purchase"), lists = Requests("shop/list");
			Run("tap GashaPackage.OnClickShop");
			Run("until Shop");
			var screen = Screen();
			Assert.Equal(lists + 1, Requests("shop/list"));
			Assert.Contains(ShopRows + "Node2/titleLabel/text: text \"Shop 4\"", screen);
			Assert.Contains(ShopRows + "Node2/priceText: text \"20\"", screen);
			Assert.Contains(ShopRows + "Node3/titleLabel/text: text \"Shop 6\"", screen);
			Assert.DoesNotContain("\"Shop 5\"", screen);

			// The box and its bronze key for 20 coins.
			Run("tap " + ShopRows + "Node2/button");
			screen = Screen();
			Assert.Contains("ShopPurchaseConfirmPopup(Clone)/nameText: text \"Shop 4\"", screen);
			Assert.Contains("ShopPurchaseConfirmPopup(Clone)/purchaseButton: button, interactable", screen);
			Run("tap ShopPurchaseConfirmPopup.OnClickPurchase");
			screen = Screen();
			Assert.Contains("popups: ShopPurchaseResultPopup", screen);
			Assert.Equal(coins - 20, Coins(u));
			Assert.Equal(1, ItemCount(u, 20));
			Assert.Equal(1, ItemCount(u, 21));
			Assert.Contains(HeaderCoins(coins - 20), screen);
			Run("tap ShopPurchaseResultPopup.OnClickOK");

			// Mistake: the 30-coin start-dash rider with fewer coins: its buy button takes no touch.
			Assert.True(Coins(u) < 30, "the shop's purchase left " + Coins(u) + " coins");
			Run("tap " + ShopRows + "Node3/button");
			Run("tap Canvas4_ForeFront/ShopStartDashUnitPopup(Clone)/listController/scrollList/scrollRect/m_Content/Node0/button");
			Run("tap ShopStartDashUnitPopup.OnClickSelect");
			screen = Screen();
			Assert.Contains("ShopPurchaseConfirmPopup(Clone)/nameText: text \"Shop 6\"", screen);
			Assert.Contains("ShopPurchaseConfirmPopup(Clone)/purchaseButton: button, not interactable", screen);
			Assert.Contains("is not interactable: nothing happened", Run("tap Canvas4_ForeFront/ShopPurchaseConfirmPopup(Clone)/purchaseButton"));
			Assert.Equal(purchases + 1, Requests("shop/purchase"));
			Assert.Equal(units, u.Units.Count);
			Run("tap ShopPurchaseConfirmPopup.OnClickClose");
			Run("tap ShopStartDashUnitPopup.OnClickClose");

			// The medal tab's BGM: the new user's medals still wait in the present box, so its buy button is disabled too.
			Run("tap Canvas1_PackageMain/Shop/tabButtonController/tabButtons1/button");
			Assert.Contains(ShopRows + "Node1/titleLabel/text: text \"Shop 5\"", Screen());
			Run("tap " + ShopRows + "Node1/button");
			screen = Screen();
			Assert.Contains("popups: ShopBgmConfirmPopup", screen);
			Assert.Contains("ShopBgmConfirmPopup(Clone)/purchaseButton: button, not interactable", screen);
			Assert.Equal(0, u.Medal);
			Run("tap ShopBgmConfirmPopup.OnClickClose");

			// The medals received from My page's present box (the Other tab) buy the BGM, once.
			var medals = u.Presents.Single(p => p.RewardType == 12);
			Run("tap Canvas3_HeaderFooter/FooterMenu/commandButtonObject/button");
			Run("until MyPage");
			Run("tap MyPagePackage.OnClickPresentButton");
			Run("tap TabButtonController.SelectTab 5");
			var row = Screen().Split('\n').Single(l => l.EndsWith("/messageText: text \"" + medals.Message + "\""));
			Run("tap " + row.Trim().Substring(0, row.Trim().IndexOf("/messageText")) + "/receiveButton");
			Run("tap PresentReceivePopup.OnClickConfirm");
			Run("tap PresentPopup.OnClickClose");
			Assert.Equal(medals.Count, u.Medal);
			Assert.Equal(medals.Count, UserData.OwnUser.medal);
			ToGasha();
			Run("tap GashaPackage.OnClickShop");
			Run("until Shop");
			Run("tap Canvas1_PackageMain/Shop/tabButtonController/tabButtons1/button");
			Run("tap " + ShopRows + "Node1/button");
			Assert.Contains("ShopBgmConfirmPopup(Clone)/purchaseButton: button, interactable", Screen());
			Run("tap ShopBgmConfirmPopup.OnClickPurchase");
			Assert.Contains("popups: ShopPurchaseResultPopup", Screen());
			Assert.Equal(medals.Count - 5, u.Medal);
			Assert.Contains(3, u.Bgms);
			Run("tap ShopPurchaseResultPopup.OnClickOK");
			// Mistake: a second buy of the BGM held, with the medals spent.
			Run("tap " + ShopRows + "Node1/button");
			Assert.Contains("ShopBgmConfirmPopup(Clone)/purchaseButton: button, not interactable", Screen());
			Assert.Equal(purchases + 2, Requests("shop/purchase"));
			Run("tap ShopBgmConfirmPopup.OnClickClose");

			// Coins for money: the age check, the store's products (user/load's paycoins), a product
			// bought: the server allows it, the store answers unpaid, the code's error popup shows.
			coins = Coins(u);
			int checks = Requests("shop/canPurchaseCoin"), adds = HostStart.Server.Requests.Count(r => r.Path == "shop/addCoin");
			Run("tap ShopPackage.ShowPaymentPopup");
			Assert.Contains("popups: AgeVerifyInputPopup", Screen());
			Run("type birthDayInputField 199001");
			Run("tap AgeVerifyInputPopup.OnClickSubmit");
			Run("tap AgeVerifyInputConfirmPopup.OnClickSubmit");
			screen = Screen();
			Assert.Contains("popups: PaymentPopup", screen);
			Assert.Contains("m_Content/Node0/productName: text \"coin x120\"", screen);
			Assert.Contains("m_Content/Node0/description: text \"120 coins\"", screen);
			Run("tap Canvas4_ForeFront/PaymentPopup(Clone)/listController/scrollList/scrollRect/m_Content/Node0/button");
			screen = Screen();
			Assert.Contains("ErrorPopup 'Canvas5_SystemPopup/ErrorPopup(Clone)'", screen);
			Assert.Equal(checks + 1, Requests("shop/canPurchaseCoin"));
			Assert.Equal(adds, HostStart.Server.Requests.Count(r => r.Path == "shop/addCoin"));
			Assert.Equal(coins, Coins(u));
			Assert.Contains(HeaderCoins(coins), screen);
			Run("tap ErrorPopup.OnClickConfirm");
			Run("tap PaymentPopup.OnClickClose");
			Assert.Contains("popups: none", Screen());
		}

		/// <summary>
		/// The gasha screen lists the server's summons; the pay gasha's lump draw with too few
		/// coins opens the store instead; a single draw plays and opens its rider's
		/// popup; the premium draw with its fixed rider opens the result list; the box draw opens the
		/// box result. Each is charged and delivered on the server.
		/// </summary>
		[Fact]
		public void GashaDrawsChargedOnTheServerOpenTheirResults()
		{
			ToGasha();
			var u = User;
			var screen = Screen();
			Assert.True(Requests("gasha/list") > 0);
			// Pay, premium, free (the new user's 200 friend points: one draw) and box.
			foreach (var node in new[] { "Node0", "Node1", "Node2", "Node3" }) Assert.Contains(GashaRows + node + "/button", screen);
			Assert.DoesNotContain(GashaRows + "Node4/button", screen);
			Assert.Contains(GashaRows + "Node2/lotCount: text \"1\"", screen);

			// Mistake: the lump draw with fewer coins than it costs opens the store (the age was
			// registered by the shop's coin purchase, so its product list) and draws nothing.
			int coins = Coins(u), units = u.Units.Count, draws = Requests("gasha/purchase");
			int lumpPrice = Convert.ToInt32(Row("pay_gasha", "id", 1)["lump_price"]);
			Assert.True(coins < lumpPrice, coins + " coins");
			Run("tap " + GashaMainButton);
			screen = Screen();
			Assert.Contains("PayGashaSelectPopup(Clone)/haveRsNumText: text \"" + coins + "\"", screen);
			Assert.Contains("PayGashaSelectPopup(Clone)/priceLump: text \"x" + lumpPrice + "\"", screen);
			Run("tap PayGashaSelectPopup.OnClickTenGashaButton");
			Assert.Contains("PaymentPopup 'Canvas4_ForeFront/PaymentPopup(Clone)'", Screen());
			Assert.Equal(draws, Requests("gasha/purchase"));
			Assert.Equal(coins, Coins(u));
			Assert.Equal(units, u.Units.Count);
			Run("tap PaymentPopup.OnClickClose");
			Run("tap PayGashaSelectPopup.OnClickClose");

			// A single draw: 3 coins, one rider, shown in its own popup.
			Run("tap " + GashaMainButton);
			Run("tap PayGashaSelectPopup.OnClickOneGashaButton");
			PlayThrough("GashaPlayPackage", "GashaPlay");
			screen = Screen();
			Assert.Equal(coins - 3, Coins(u));
			Assert.Equal(units + 1, u.Units.Count);
			Assert.Equal(u.Units.Count, UserData.Unit.Count);
			Assert.Contains("popups: UserRiderPopup 'Canvas4_ForeFront/UserRiderPopup(Clone)' \"" + UnitName(u.Units.Last()["unit_id"]) + "\"", screen);
			Assert.Contains(HeaderCoins(coins - 3), screen);
			Run("tap UserRiderPopup.OnClickClose");

			// The premium draw: its rider and the summon's fixed rider (shown first) and item.
			coins = Coins(u);
			units = u.Units.Count;
			int items = ItemCount(u, 1);
			var premium = Row("premium_gasha", "id", 1);
			int premiumPrice = Convert.ToInt32(premium["price"]);
			Run("tap " + GashaRows + "Node1/button");
			Run("wait 30");
			Run("tap " + GashaMainButton);
			Assert.Contains("PremiumGashaSelectPopup(Clone)/priceOne: text \"x" + premiumPrice + "\"", Screen());
			Run("tap PremiumGashaSelectPopup.OnClickOneGashaButton");
			PlayThrough("GashaPlayPackage", "GashaPlay");
			Assert.Contains("popups: GashaResultPopup", Screen());
			Assert.Equal(coins - premiumPrice, Coins(u));
			Assert.Equal(units + 2, u.Units.Count);
			Assert.Equal(items + 1, ItemCount(u, 1));
			Assert.Equal(u.Units.Count, UserData.Unit.Count);
			Run("tap GashaResultListNode.OnClick in List_1");
			Assert.Contains("UserRiderPopup 'Canvas4_ForeFront/UserRiderPopup(Clone)' \"" + UnitName(u.Units.Last()["unit_id"]) + "\"", Screen());
			Run("tap UserRiderPopup.OnClickClose");
			Run("tap GashaResultPopup.OnConfirmButton");

			// The free draw with the friend points: one rider of its lineup.
			units = u.Units.Count;
			Run("tap " + GashaRows + "Node2/button");
			Run("wait 30");
			Run("tap " + GashaMainButton);
			Assert.Contains("FreeGashaSelectPopup(Clone)/fpLabel: text \"200\"", Screen());
			Run("tap FreeGashaSelectPopup.OnClickOneGashaButton");
			PlayThrough("GashaPlayPackage", "GashaPlay");
			Assert.Equal(0, u.FriendPoint);
			Assert.Equal(units + 1, u.Units.Count);
			Assert.Equal(0, UserData.OwnUser.friend_point);
			Assert.Contains("UserRiderPopup 'Canvas4_ForeFront/UserRiderPopup(Clone)' \"" + UnitName(u.Units.Last()["unit_id"]) + "\"", Screen());
			Run("tap UserRiderPopup.OnClickClose");

			// The box draw with the shop's box and bronze key: one of the bronze contents.
			var held = u.Items.ToDictionary(i => i.ItemId, i => i.Count);
			Run("tap " + GashaRows + "Node3/button");
			Run("wait 30");
			Run("tap " + GashaMainButton);
			screen = Screen();
			Assert.Contains("BoxGashaSelectPopup(Clone)/boxLabel: text \"1\"", screen);
			Assert.Contains("BoxGashaSelectPopup(Clone)/bronzeKeyLabel: text \"x1\"", screen);
			Run("tap BoxGashaSelectPopup.OnClikcBronzeOne");
			PlayThrough("GashaBoxPlayPackage", "GashaBoxPlay");
			screen = Screen();
			Assert.Contains("popups: GashaBoxResultPopup", screen);
			Assert.Equal(0, ItemCount(u, 20));
			Assert.Equal(0, ItemCount(u, 21));
			var drawn = u.Items.Single(i => i.ItemId != 20 && i.ItemId != 21 && i.Count != (held.ContainsKey(i.ItemId) ? held[i.ItemId] : 0));
			Assert.Contains("GashaBoxResultPopup(Clone)/listcontroller/scrollList/scrollRect/m_Content/Node0/nameScrollScript/text: text \""
				+ Row("item", "id", drawn.ItemId)["name"] + "\"", screen);
			Run("tap GashaBoxResultPopup.OnConfirmButton");
			Assert.Contains("popups: none", Screen());
		}
	}
}
