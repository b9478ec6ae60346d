/*
 * Turns server reward data into IReceivable objects and merges granted items, riders, emblems,
 * housing items, icons and BGMs, plus scalar currencies, into the shared UserData store. Create
 * maps a numeric type code onto a concrete receivable. Receive(ResponseReceivable) first builds
 * the reward list from response.rewards, then passes each user_* collection to the typed Receive
 * overloads, and finally adds coin, cash, exp, friend points and medals. The typed overloads check
 * capacity or duplicate ids before appending, and clear rider-book or emblem caches so they are
 * rebuilt with the new entries.
 */
namespace App
{
	using System.Collections.Generic;
	using App.Model;
	using App.Service;

	/// <summary>
	/// 受領可能なオブジェクト.
	/// </summary>
	public static class Receivable
	{
		/// <summary>
		/// 受領オブジェクトの型.
		/// TypeConst.cs と値を合わせること.
		/// </summary>
		public enum Type
		{
			None             = 0, // ありえない
			Item             = 1, // アイテム
			Unit              = 2, // ライダー
			Emblem           = 3, // 紋章
			Icon             = 4, // アイコン
			HousingItem      = 5, // ハウジングアイテム
			Cash             = 6, // キャッシュ
			Coin             = 7, // コイン
			Exp              = 8, // 経験値
			FriendPoint      = 9, // フレンドポイント
			Ap               = 10, // 行動力
			GuildAbility     = 11, // ギルドアビリティ(ギルド用紋章に変換される)
			Medal            = 12, // メダル
			Bgm			 = 13, // BGM
			/// <summary>
			/// ToBeSoledUnit has no case in Create, so a code of 14 falls through to the error log
			/// there and yields null.
			/// </summary>
			ToBeSoledUnit    = 14, // 売却予定ライダー(一括受け取りの対象外)
		}

		/// <summary>
		/// 生成.
		/// </summary>
		public static  IReceivable Create( int type, long id, int count )
		{
			// The cast does not validate the code; a value outside the enum, such as 99, matches
			// no case and reaches the error log below.
			Receivable.Type targetType = (Receivable.Type)type;
			switch ( targetType ) {
			case Receivable.Type.Item :
				// Every type except Unit narrows the long id to int; only rider ids keep the full
				// long range.
				return new ItemReceivable( (int)id, count );
			case Receivable.Type.Unit :
				return new UnitReceivable( id, count );
			case Receivable.Type.Emblem :
				return new EmblemReceivable( (int)id, count );
			case Receivable.Type.Icon :
				return new IconReceivable( (int)id, count );
			case Receivable.Type.HousingItem :
				return new HousingItemReceivable( (int)id, count );
			case Receivable.Type.Cash :
				return new CashReceivable( (int)id, count );
			case Receivable.Type.Coin :
				return new CoinReceivable( (int)id, count );
			case Receivable.Type.Exp :
				return new ExpReceivable( (int)id, count );
			case Receivable.Type.FriendPoint :
				return new FriendPointReceivable( (int)id, count );
			case Receivable.Type.Ap :
				return new ApReceivable( (int)id, count );
			case Receivable.Type.Medal :
				return new MedalReceivable( (int)id, count );
			case Receivable.Type.Bgm :
				return new BgmReceivable( (int)id, count );
			// None and GuildAbility return null silently, without the error log that unknown codes
			// produce.
			case Receivable.Type.None:
			case Receivable.Type.GuildAbility:
				return null;
			}
			UnityEngine.Debug.LogError( "invalid receivable type." );
			return null;
		}

		/// <summary>
		/// 生成.
		/// </summary>
		public static IReceivable Create( Reward reward )
		{
			return Receivable.Create( reward.type, reward.id, reward.count );
		}

		/// <summary>
		/// 付与.
		/// </summary>
		public static List<IReceivable> Receive( ResponseReceivable response )
		{
			// A null response yields null rather than an empty list, so callers must tell the two
			// apart.
			if ( response == null ) {
				return null;
			}

			var result = new List<IReceivable>();

			// 報酬情報
			foreach ( var reward in response.rewards ) {
				// The returned list only describes the rewards and can hold null entries for codes
				// that Create maps to null. Ownership actually changes through the user_*
				// collections and scalar fields handled below.
				result.Add( Receivable.Create( reward ) );
			}

			// アイテム
			if ( response.user_items != null ) {
				foreach ( var userItem in response.user_items ) {
					Receivable.Receive( userItem );
				}
			}

			// ライダー
			if ( response.user_units != null ) {
				foreach ( var userUnit in response.user_units ) {
					Receivable.Receive( userUnit );
				}
			}

			// 紋章
			if ( response.user_emblems != null ) {
				foreach ( var userEmblem in response.user_emblems ) {
					Receivable.Receive( userEmblem );
				}
			}

			// ハウジングアイテム
			if ( response.user_housing_items != null ) {
				foreach ( var userHousingItem in response.user_housing_items ) {
					Receivable.Receive( userHousingItem );
				}
			}

			// アイコン
			if ( response.user_icons != null ) {
				foreach ( var userIcon in response.user_icons ) {
					Receivable.Receive( userIcon );
				}
			}

			// Bgm
			if ( response.user_bgms != null )
			{
				foreach ( var userBgm in response.user_bgms )
				{
					Receivable.Receive( userBgm );
				}
			}

			// Scalar amounts are applied after all collections, in this fixed order; exp goes
			// through TryLevelup, so it can raise the user's level.
			Receivable.ReceiveCoin( response.coin );
			Receivable.ReceiveCash( response.cash );
			Receivable.ReceiveExp( response.exp );
			Receivable.ReceiveFriendPoint( response.friend_point );
			Receivable.ReceiveMedal( response.medal );


			return result;
		}

		/// <summary>
		/// 付与.
		/// ライダーはuser_unit_idが決まっているのでクラス単位.
		/// </summary>
		public static void Receive( UserRider userUnit )
		{
			// Capacity is checked through a UnitReceivable for one rider of this unit_id; when it
			// is refused, the rider is logged and dropped rather than added.
			IReceivable target = Receivable.Create( (int)Receivable.Type.Unit, userUnit.unit_id, 1 );
			if ( target.CanReceive() == false ) {
				UnityEngine.Debug.LogError( "cannot receive unit. already max." );
				return;
			}
			// Nulling the rider book cache before adding forces it to be rebuilt with the new
			// rider included.
			UserData.RiderBookList = null; // 所持リセット
			UserData.Unit.List.Add( userUnit );
		}

		/// <summary>
		/// アイテム受領
		/// 受領可能なものは精査済みの前提
		/// </summary>
		/// <param name='newUserItem'>
		/// New user item.
		/// </param>
		public static void Receive( UserItem newUserItem )
		{
			// The capacity check uses the full incoming count; a refused grant leaves any stored
			// entry for this item untouched.
			IReceivable target = Receivable.Create( (int)Receivable.Type.Item, newUserItem.item_id, newUserItem.count );
			if ( target.CanReceive() == false ) {
				UnityEngine.Debug.LogErrorFormat( "cannot receive item. id = {0}, count = {1}", newUserItem.item_id, newUserItem.count );
				return;
			}

			// Items merge by item_id: an existing entry takes the added count and the new expiry
			// date, so a repeat grant does not append a second entry.
			UserItem oldUserItem = UserData.Item.FindById( newUserItem.item_id );
			if ( oldUserItem == null ) {
				// 新規付与はリストを追加するのみ
				UserData.Item.List.Add( newUserItem );
				// From here on oldUserItem refers to the entry that is now in the list, so the VIP
				// check below reads the stored item.
				oldUserItem = newUserItem;
			} else {
				// 既存はカウントを増やし、有効期限を上書きする
				oldUserItem.AddCount( newUserItem.count );
				oldUserItem.expiry_date = newUserItem.expiry_date;
			}

			//VIPチケットの場合キャッシュをリセット
			Item item = oldUserItem.Item;
			// Only VIP items whose attribute equals 11 affect AP. When the AP base is already at
			// its maximum, the AP timestamp restarts from now before the AP cache is reset.
			if ( item.IsVip () && item.attribute == 11 ) {
				if ( UserData.OwnUser.IsMaxApBase () ) {
					UserData.OwnUser.last_ap_date = App.Util.AppTime.Now;
				}
				UserData.OwnUser.ResetApCache ();
			}
		}

		/// <summary>
		/// 付与.
		/// 紋章はuser_emblem_idが決まっているので個別.
		/// </summary>
		public static void Receive( UserEmblem user_emblem )
		{
			// Emblems are appended without a duplicate check because each has its own user emblem
			// id; the cache clear that follows makes GetDictionaryForEmblem rebuild its groups.
			UserData.Emblem.List.Add( user_emblem );
			// 紋章のキャッシュをクリア
			UserData.Emblem.ClearDictionaryForEmblem();
		}

		/// <summary>
		/// 付与.
		/// ハウジングアイテムは、IDを決め打ちして必ず1個しか持てないため、IDを元にチェックし、重複した場合は、リストに追加せず弾く.
		/// </summary>
		public static void Receive( UserHousingItem newUserHousingItem )
		{
			// Lookup is by housing_item_id; a second grant of the same id is only logged as a
			// warning, and the list keeps one entry for it.
			UserHousingItem itemInList = UserData.HousingItem.FindById( newUserHousingItem.housing_item_id );
			if ( itemInList == null ) {
				// 新規付与はリストを追加するのみ
				UserData.HousingItem.List.Add( newUserHousingItem );
			} else {
				UnityEngine.Debug.LogWarningFormat( "get duplicate housing item. housing item id:{0}", newUserHousingItem.housing_item_id );
			}
		}

		/// <summary>
		/// 付与.
		/// アイコンは、IDを決め打ちして必ず1個しか持てないため、IDを元にチェックし、重複した場合は、リストに追加せず弾く.
		/// </summary>
		public static void Receive( UserIcon newUserIcon )
		{
			// Same rule as housing items, keyed by icon_id.
			UserIcon itemInList = UserData.Icon.FindById( newUserIcon.icon_id );
			if ( itemInList == null ) {
				// 新規付与はリストを追加するのみ
				UserData.Icon.List.Add( newUserIcon );
			} else {
				UnityEngine.Debug.LogWarningFormat( "get duplicate icon. icon id:{0}", newUserIcon.icon_id );
			}
		}

		/// <summary>
		/// 付与.
		/// BGMは、IDを決め打ちして必ず1個しか持てないため、IDを元にチェックし、重複した場合は、リストに追加せず弾く.
		/// </summary>
		public static void Receive( UserBgm newUserBgm )
		{
			// Same rule as housing items, keyed by bgm_id.
			UserBgm itemInList = UserData.Bgm.FindById( newUserBgm.bgm_id );
			if ( itemInList == null ) {
				// 新規付与はリストを追加するのみ
				UserData.Bgm.List.Add( newUserBgm );
			} else {
				UnityEngine.Debug.LogWarningFormat( "get duplicate bgm. bgm id:{0}", newUserBgm.bgm_id );
			}
		}

		/// <summary>
		/// 付与：コイン.
		/// </summary>
		public static void ReceiveCoin( int coin )
		{
			UserData.OwnUser.AddFreeCoin( coin );
		}

		/// <summary>
		/// 付与：キャッシュ.
		/// </summary>
		public static void ReceiveCash( int cash )
		{
			UserData.OwnUser.AddCash( cash );
		}

		/// <summary>
		/// 付与：経験値.
		/// </summary>
		public static void ReceiveExp( int exp )
		{
			UserData.OwnUser.TryLevelup( exp );
		}

		/// <summary>
		/// 付与：フレンドポイント.
		/// </summary>
		public static void ReceiveFriendPoint( int pt )
		{
			UserData.OwnUser.AddFriendPoint( pt );
		}

		/// <summary>
		/// 付与：メダル.
		/// </summary>
		public static void ReceiveMedal( int medal )
		{
			UserData.OwnUser.AddMedal( medal );
		}
	}
}
