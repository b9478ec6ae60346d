/*
 * Holds the user's emblems together with a lazily built cache that groups unexpired emblems by
 * emblem_id. GetList drops emblems whose master is missing or expired, and both FindById and the
 * cache read through it. Remove and InitInner clear the cache, so the next GetDictionaryForEmblem
 * call rebuilds it from the current list.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model;

namespace App
{
	/// <summary>
	/// ユーザー紋章データ
	/// </summary>
	public class UserEmblemData : BaseUserData<UserEmblem>
	{
		/// <summary>
		/// 紋章IDに対するユーザー紋章リストのキャッシュ
		/// </summary>
		private Dictionary<int, List<UserEmblem>> dictionaryForEmblem = new Dictionary<int, List<UserEmblem>>();

		/// <summary>
		/// 初期化
		/// </summary>
		protected override void InitInner()
		{
			if ( this.dictionaryForEmblem.Count > 0 ) {
				this.ClearDictionaryForEmblem();
			}
		}
		/// <summary>
		/// 無効になった紋章を除いたリストを返す
		/// </summary>
		/// <returns>The list.</returns>
		public List<UserEmblem> GetList()
		{
			// A new filtered list is built on every call, so callers that loop should keep the
			// result rather than call this again.
			return this.List.Where( m => {
				var emblem = m.Emblem;
				return emblem != null && !emblem.IsExpired();
			} ).ToList();
		}

		public UserEmblem FindById( int id )
		{
			return this.GetList().FirstOrDefault( m => m.id == id );
		}

		/// <summary>
		/// Dictionary キャッシュのクリア
		/// </summary>
		public void ClearDictionaryForEmblem()
		{
			this.dictionaryForEmblem.Clear();
		}

		/// <summary>
		/// サーバAPI対応用 Dictionary作成処理
		/// 紋章IDごとの リストを持つDictionaryを作成する
		/// </summary>
		/// <returns>The dictionary for emblem.</returns>
		public Dictionary<int, List<UserEmblem>> GetDictionaryForEmblem()
		{
			// キャッシュが空なら作成
			if ( this.dictionaryForEmblem.Count == 0 ) {
				this.dictionaryForEmblem.Clear();
				// While the filtered list is empty the cache also stays empty, so it is rebuilt on
				// every call.
				foreach ( UserEmblem tmpUserEmblem in this.GetList() ) {
					List<UserEmblem> tmpUserEmblemList;
					if ( !this.dictionaryForEmblem.TryGetValue( tmpUserEmblem.emblem_id, out tmpUserEmblemList ) ) {
						tmpUserEmblemList = new List<UserEmblem>();
						this.dictionaryForEmblem.Add( tmpUserEmblem.emblem_id, tmpUserEmblemList );
					}
					tmpUserEmblemList.Add( tmpUserEmblem );
				}
			}
			return this.dictionaryForEmblem;
		}

		/// <summary>
		/// 紋章ID(EmblemMaster.Id)から Dictionary作成処理
		/// 紋章IDに対する ユーザー紋章のリストを返すこと
		/// </summary>
		/// <returns>The emblem list.</returns>
		public List<UserEmblem> GetListForEmblemByEmblemId( int emblemId )
		{
			List<UserEmblem> tmpList;
			// On a hit, the returned list is the one stored in the cache, not a copy.
			var master = this.GetDictionaryForEmblem().TryGetValue( emblemId, out tmpList );
			// Only the first entry's expiry is checked, because every entry in a group has the
			// same emblem_id.
			if ( master && !tmpList.First().Emblem.IsExpired() ) {
				return tmpList;
			}
			return null;
		}

		/// <summary>
		/// 値で削除する
		/// </summary>
		public bool Remove( UserEmblem userEmblem )
		{
			// Removes from the unfiltered backing list, so emblems that GetList hides as expired
			// can still be removed.
			var isRemoved = this.list.Remove( userEmblem );
			if ( isRemoved )
			{//要素が削除できた場合のみ
				this.ClearDictionaryForEmblem();// 紋章のキャッシュをクリア
			}
			return isRemoved;
		}
	}
}
