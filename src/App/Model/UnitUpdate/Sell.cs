/*
 * Holds the units and items picked for sale, computes the expected cash and applies the server's
 * sell result. UpdateMaterialList replaces the selection and skips dummy entries. Sold removes
 * each sold unit from UserData and consumes one of each listed item. It then adds the server's
 * cash, receives any bonus and clears the selection. GetConfirmNotice chooses at most one of three
 * warnings and may append a limited-emblem notice.
 */
using System.Collections.Generic;
using System.Linq;
using App.Service;

namespace App.Model.UnitUpdate
{
	public class Sell {
		protected List<UnitMaterial> matList = new List<UnitMaterial>();

		public Sell()
		{
		}

		public void Clear()
		{
			matList.Clear();
		}

		public List<UnitMaterial> GetList()
		{
			// Returns the live list, not a copy.
			return matList;
		}

		public List<UnitMaterial> GetUnitList()
		{
			return matList.Where(mat => mat.IsUnit).ToList();
		}

		public List<UnitMaterial> GetItemList()
		{
			return matList.Where(mat => mat.IsItem).ToList();
		}

		public void UpdateMaterialList( List<UnitMaterial> list )
		{
			matList.Clear();
			foreach( UnitMaterial m in list ) {
				if( ! m.IsDummy ) {
					matList.Add( m );
				}
			}
		}

		public int GetTotalNum()
		{
			return matList.Count;
		}

		public List<int> GetUnitIds()
		{
			List<int> ids = new List<int>();
			foreach( UnitMaterial um in GetUnitList()) {
				ids.Add( um.unit.id );
			}
			return ids;
		}

		public Dictionary<long, int> GetItemIdNumsDict()
		{
			Dictionary<long, int> dict = new Dictionary<long, int>();
			foreach( UnitMaterial item in GetItemList() ) {
				long key = item.item.item_id;
				if ( ! dict.ContainsKey( key ) ) dict.Add( key, 0 );
				// Counts entries per item_id; item 7 listed three times gives {7: 3}.
				dict[ item.item.item_id ]++;
			}
			return dict;
		}

		public bool CanSell()
		{
			return matList.Count > 0;
		}

		public int CalcSellCash()
		{
			return CalcSellCash( matList );
		}

		public int CalcSellCash( List<UnitMaterial> list )
		{
			int cash = 0;
			if( list == null ) { return cash; }

			foreach( UnitMaterial m in list ) {
				// Entries that are neither units nor items add nothing.
				if( m.IsUnit ) {
					cash += m.unit.CaclSellCash();
				}
				else if( m.IsItem ) {
					cash += m.item.Item.sell_price;
				}
			}
			return cash;
		}

		public SellResult Sold( ResponseSell responseSell )
		{
			if ( responseSell.cash != CalcSellCash() ) {
				UnityEngine.Debug.LogWarningFormat( "sell cash mismatch, server = {0}, client = {1}", responseSell.cash - UserData.OwnUser.cash, CalcSellCash() );
			}

			// 武器を削除
			foreach( int id in GetUnitIds() ) {
				// Ids are read before Clear runs at the end, because Clear empties the list they
				// come from.
				UserData.Unit.RemoveById( id );
			}

			// アイテムを消費
			foreach( UnitMaterial item in GetItemList() ) {
				// An item listed n times is consumed n times, matching the counts sent by
				// GetItemIdNumsDict.
				item.item.Consume( 1 );
			}

			// cash 加算
			UserData.OwnUser.AddCash( responseSell.cash );
			List<IReceivable> rewards = null;
			if( responseSell.HasBonus() ) {
				rewards = Receivable.Receive( responseSell.bonus );
			}
			UserData.NotifyChangeOwnUser();

			SellResult sellResult = new SellResult( responseSell.cash, rewards );

			// The result is built before Clear, so the caller still gets the cash and rewards.
			Clear();

			return sellResult;
		}

		public string GetConfirmNotice()
		{
			string strNotice = string.Empty;

			// レア以上の武器が含まれていたら表示
			if( matList.Any( m => m.IsUnit && m.unit.unit.IsRare() ) ) {
				strNotice = Singleton<LocaleTextManager>.Instance.GetText( "UNIT_SELL_WARNING_UNIT_RARE" );
			}
			// 強化・進化してる武器が含まれていたら表示
			else if( matList.Any( m => m.IsUnit && ( m.unit.level > 1 || m.unit.rank > 1 || m.unit.unit.IsEvolved() ) ) ) {
				strNotice = Singleton<LocaleTextManager>.Instance.GetText( "UNIT_SELL_WARNING_UNIT_ENHANCE" );
			}
			// レア以上の強化アイテムが含まれていたら表示
			else if( matList.Any( m => m.IsItem && ( m.item.Item.IsRankUp() || m.item.Item.IsSpecialUp() || m.item.Item.IsSpecialLimitBreak() ) ) ) {
				strNotice = Singleton<LocaleTextManager>.Instance.GetText( "UNIT_SELL_WARNING_ITEM_RARE" );
			}

			// エンブレムが装備されているユニットが含まれていたら表示
			if( matList.Any( m => m.IsUnit && m.unit.HasLimitedEmblem() ) ) {
				// A blank line separates the limited-emblem notice from an earlier warning.
				if( strNotice != string.Empty ) { strNotice += "\n\n"; }
				strNotice += Singleton<LocaleTextManager>.Instance.GetText( "UNIT_SELL_WARNING_NOICE_LIMITED" );
			}

			return strNotice;
		}

		public Dictionary<string,string> GetAPIParams()
		{
			Dictionary<string, string> postData = HttpClient.CreateListedPostDataIndexSafe( "user_unit_ids", GetUnitIds().ToArray() );
			// Sends unit ids as an indexed list and item ids with their counts.
			return HttpClient.AddDictionaryPostData( postData, "item_ids", GetItemIdNumsDict() );
		}

		public class SellResult
		{
			public int cash;
			public List<IReceivable> rewards;

			public SellResult( int cash, List<IReceivable> rewards )
			{
				this.cash = cash;
				this.rewards = rewards;
			}
		}
	}
}
