using System;

namespace App.Model
{
	/// <summary>
	/// Owned emblem with its level and where it is equipped; rider_id 0 means it is not equipped.
	/// </summary>
	public class UserEmblem : ModelBase
	{
		/// <summary>
		/// ユーザー紋章ID
		/// </summary>
		public int id;

		/// <summary>
		/// 紋章ID
		/// </summary>
		public int emblem_id;

		/// <summary>
		/// レベル
		/// </summary>
		public int level;

		/// <summary>
		/// ライダーID
		/// </summary>
		public long rider_id;

		/// <summary>
		/// スロット番号
		/// </summary>
		public int slot_no;

		/// <summary>
		/// 基本の紋章
		/// </summary>
		public Emblem Emblem {
			get {
				return Data.Emblem.GetByKey( this.emblem_id );
			}
		}

		/// <summary>
		/// 装着者が存在するか
		/// </summary>
		/// <returns><c>true</c>, if owner was had, <c>false</c> otherwise.</returns>
		public bool HasOwner()
		{
			// Zero is the "not equipped" value that Unequip sets.
			return this.rider_id != 0;
		}

		/// <summary>
		/// 指定の装着者か
		/// </summary>
		/// <returns><c>true</c>, if owner was ised, <c>false</c> otherwise.</returns>
		/// <param name="unitId">ユーザーライダーのid.</param>
		public bool IsOwner( int unitId )
		{
			return this.HasOwner() && this.rider_id == unitId;
		}

		/// <summary>
		/// 装着者を取得する
		/// </summary>
		/// <returns>The owner.</returns>
		public UserRider GetOwner()
		{
			if( !this.HasOwner() ) {
				UnityEngine.Debug.LogError( "Not Has Owner" );
				return null;
			}
			// rider_id is stored as a long but narrowed to int for the lookup.
			return UserData.Unit.FindById( ( int )this.rider_id );
		}

		/// <summary>
		/// 最大レベルかどうか
		/// </summary>
		/// <returns><c>true</c>, if max level was ised, <c>false</c> otherwise.</returns>
		/// <param name="add">加算レベル数.</param>
		public bool IsMaxLevel( int add = 0 )
		{
			// With add, this checks ahead of time: for example level 8 with add 2 against a max of
			// 10 is already max.
			return this.level + add >= this.Emblem.GetMaxLevel();
		}

		/// <summary>
		/// レベルを上げる
		/// </summary>
		public void Levelup()
		{
			this.AddLevel();
		}

		/// <summary>
		/// レベルを加算する
		/// </summary>
		/// <param name="add">加算数.</param>
		public void AddLevel( int add = 1 )
		{
			// Clamped, so the level never goes past the emblem's max level.
			this.level = Math.Min( this.level + add, this.Emblem.GetMaxLevel() );
		}

		/// <summary>
		/// ライダーに装着する
		/// </summary>
		/// <param name="slot">スロット番号.</param>
		/// <param name="unit">ユーザーライダー.</param>
		public void Equip( int slot, UserRider unit )
		{
			this.rider_id = unit.id;
			this.slot_no = slot;
		}

		public void Unequip()
		{
			this.rider_id = 0;
			this.slot_no = 0;
		}

		/// <summary>
		/// レーティング増加値を計算
		/// </summary>
		/// <returns>The ability rating.</returns>
		public float CalcAbilityRating()
		{
			var ability = this.Emblem.Ability;
			// Rating grows in tenths per level, for example a rating of 5 at level 4 gives 2.0.
			return ability.rating * this.level / 10f;
		}

		/// <summary>
		/// クローンの作成
		/// </summary>
		public UserEmblem Clone()
		{
			// Shallow copy; the Emblem property still resolves through emblem_id.
			return this.MemberwiseClone() as UserEmblem;
		}
	}
}
