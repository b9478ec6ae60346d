/*
 * Stages an emblem loadout for one base unit before applying it. SetBase clears all state and
 * copies the unit's emblems into tmpEmblems, keyed by slot number from 1. EquipTmp and UnequipTmp
 * edit only that staging copy, and IsFitting reports whether it differs from the unit. Commit
 * first removes each staged emblem from any other unit that owns it, then writes the staging to
 * the base unit and reloads it. The EmblemEquip dictionary is built on first use and cached until
 * Clear or a reload request.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate
{
	public class Equip
	{
		protected UserRider baseUnit;
		protected Dictionary<string, EmblemEquip> emblemDict;
		protected int selectedSlot;
		/// <summary>
		/// A null value means the slot is staged as empty, while a missing key means the slot was
		/// never filled from the base.
		/// </summary>
		protected Dictionary<int, UserEmblem> tmpEmblems = new Dictionary<int, UserEmblem>();

		public Equip()
		{
		}

		public void SetBase( UserRider unit )
		{
			Clear();
			baseUnit = unit;
			CreateTmpEmblemList();
		}

		public UserRider GetBase()
		{
			return baseUnit;
		}

		public bool HasBase()
		{
			return GetBase() != null;
		}

		public void ReloadBase()
		{
			if ( ! HasBase() ) { return; }
			SetBase( GetBase() );
		}

		public bool IsFitting()
		{
			if ( ! HasBase() ) { return false; }

			int s = 1;
			foreach (UserEmblem ue in GetBase().GetEmblems()) {
				// The first slot that is missing from the staging, or whose staged emblem differs
				// by != from the unit's, counts as a change.
				if (! tmpEmblems.ContainsKey(s) ) { return true; }
				if (tmpEmblems[s] != ue ) { return true; }
				s++;
			}
			return false;
		}

		public void SetSelectedSlot( int index )
		{
			selectedSlot = index;
		}

		public bool IsSelectedSlot()
		{
			// Slots start at 1, and Clear resets this to 0, so 0 or less means no slot is
			// selected.
			return selectedSlot > 0;
		}

		public bool IsSelectedAllSlot()
		{
			return IsSelectedSlot() && GetSelectedSlotCategory() == Emblem.Category.All;
		}

		public Emblem.Category GetSelectedSlotCategory()
		{
			if ( ! HasBase() || ! IsSelectedSlot() ) {
				UnityEngine.Debug.LogWarning( "slot not selected" );
				return Model.Emblem.Category.None;
			}
			return GetBase().unit.GetEmblemSlotCategory( selectedSlot );
		}

		public void CreateTmpEmblemList()
		{
			if ( ! HasBase() ) {
				UnityEngine.Debug.LogWarning( "unit not set" );
				return;
			}
			tmpEmblems.Clear();
			int s = 1;
			foreach (UserEmblem ue in GetBase().GetEmblems()) {
				tmpEmblems.Add(s, ue);
				s++;
			}
		}

		public List<UserEmblem> GetTmpEmblemList()
		{
			return tmpEmblems.Values.ToList();
		}

		public bool HasTmpEmblem()
		{
			return GetTmpEmblemList().Any(m => m != null);
		}

		public List<int> GetTmpEmblemIds()
		{
			List<int> ids = new List<int>();
			foreach( UserEmblem ue in tmpEmblems.Values ) {
				// Empty slots add 0, so the list keeps one entry per staged slot.
				ids.Add( ue != null ? ue.id : 0 );
			}
			return ids;
		}

		public int GetCountCanEquip( EmblemEquip ee )
		{
			int tmpUseNum = HasBase() ? GetTmpEmblemList().Count( ue => ue != null && ee.IsMatch( ue ) ) : 0;
			// Free copies are the owned count minus staged matches; for example, 3 owned with 1
			// staged gives 2, and the result never drops below 0.
			return UnityEngine.Mathf.Max( ee.GetCount() - tmpUseNum, 0 );
		}

		public bool CanEquip( EmblemEquip ee )
		{
			return ee.IsEmblem && GetCountCanEquip( ee ) > 0;
		}

		public bool IsNeedReplaceFromOther( EmblemEquip ee )
		{
			List<int> tmpEmbIds = GetTmpEmblemIds();
			// True when every matching emblem is already staged or belongs to another unit, so
			// equipping one means taking it from that unit.
			return ! ee.GetEmblems().Any( ue => ! tmpEmbIds.Contains( ue.id ) && ( ! ue.HasOwner() || ue.rider_id == GetBase().id ) );
		}

		public Dictionary<string, EmblemEquip> GetDict( bool reload = false )
		{
			if ( reload || emblemDict == null ) {
				emblemDict = EmblemEquip.CreateDict();
			}
			return emblemDict;
		}

		public List<EmblemEquip> GetList( bool reload = false )
		{
			return GetDict( reload ).Values.ToList();
		}

		public void EquipTmp( int slot, EmblemEquip ee )
		{
			if ( ! CanEquip( ee ) ) {
				UnityEngine.Debug.LogWarningFormat( "can not equip emblem, emblem_id = {0}", ee.emblem.id );
				return;
			}

			// 装備してないもののうち装備それてるものの中からrider_idが自分の持ち物としてあれば優先的にとる
			List<int> tmpEmbIds = GetTmpEmblemIds();
			UserEmblem ue = ee.GetEmblems().OrderByDescending(emb => emb.rider_id).FirstOrDefault( u => ! tmpEmbIds.Contains( u.id ) && ( ! u.HasOwner() || u.rider_id == GetBase().id ) );
			// When no copy is unstaged and either unowned or owned by the base, the staging is
			// left unchanged.
			if ( ue == null ) {
				UnityEngine.Debug.LogWarningFormat( "data not found, emblem_id = {0}, level = {1}", ee.emblem.id, ee.level );
				return;
			}
			EquipTmp( slot, ue );
		}

		public void EquipTmp( int slot, UserEmblem ue )
		{
			UnequipTmp( slot );
			// The assignment also adds the slot when it was not yet in the dictionary.
			tmpEmblems[slot] = ue;
		}

		public void UnequipTmp( int slot )
		{
			if ( tmpEmblems.ContainsKey( slot ) ) {
				tmpEmblems[ slot ] = null;
			}
		}

		public void Commit()
		{
			// Unequipping from other owners first keeps one emblem from staying on two units after
			// the update.
			foreach( UserEmblem ue in tmpEmblems.Values.Where( m => ( m != null && m.HasOwner() && ! m.IsOwner( GetBase().id ) ) ) ) {
				ue.GetOwner().UnequipEmblem( ue.id );
			}
			GetBase().UpdateEmblems( tmpEmblems );
			// ReloadBase runs Clear, which also drops the cached dictionary and the selected slot
			// before the staging is rebuilt from the updated unit.
			ReloadBase();
		}

		public void Clear()
		{
			baseUnit = null;
			emblemDict = null;
			tmpEmblems.Clear();
			selectedSlot = 0;
		}
	}
}
