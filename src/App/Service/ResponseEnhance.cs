/*
 * Holds the server's enhancement response with the updated unit, cash and emblem changes. Each
 * getter returns its emblem group, or a new empty list when the group or its container is missing,
 * so callers can iterate without null checks.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	public class ResponseEnhance : CommonResponse
	{
		public UserRider after;
		public UpdateEmblems update_emblems;
		public int cash;

		public List<UserEmblem> GetEnhanceEmblems()
		{
			if( update_emblems != null && update_emblems.enhance != null ) {
				return update_emblems.enhance;
			}
			return new List<UserEmblem>();
		}

		public List<UserEmblem> GetInheritEmblems()
		{
			if( update_emblems != null && update_emblems.inherit != null ) {
				return update_emblems.inherit;
			}
			return new List<UserEmblem>();
		}

		public List<UserEmblem> GetUnequipEmblems()
		{
			if( update_emblems != null && update_emblems.unequip != null ) {
				return update_emblems.unequip;
			}
			return new List<UserEmblem>();
		}
	}
}
