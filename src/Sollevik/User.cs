/*
 * Holds a user's profile as plain strings, with no logic or validation. Each property carries a
 * JsonFx JsonName attribute that ties it to a snake_case JSON key, such as BloodType to
 * "blood_type". Values pass through as text, so nothing here checks or converts formats.
 */
using System;

namespace Sollevik
{
	public class User
	{
		public User ()
		{
		}

		/* property */
		[JsonFx.JsonName("guid")]
		public string Guid { get; set; }

		[JsonFx.JsonName("address")]
		public string Address { get; set; }

		[JsonFx.JsonName("bio")]
		public string Bio { get; set; }

		/// <summary>
		/// Birthday is kept as raw text, so nothing here parses or checks it as a date.
		/// </summary>
		[JsonFx.JsonName("birthday")]
		public string Birthday { get; set; }

		[JsonFx.JsonName("blood_type")]
		public string BloodType { get; set; }

		[JsonFx.JsonName("city_code")]
		public string CityCode { get; set; }

		[JsonFx.JsonName("cover_image")]
		public string CoverImage { get; set; }

		[JsonFx.JsonName("email")]
		public string Email { get; set; }

		[JsonFx.JsonName("first_name")]
		public string FirstName { get; set; }

		[JsonFx.JsonName("gender")]
		public string Gender { get; set; }

		[JsonFx.JsonName("icon_image")]
		public string IconImage { get; set; }

		[JsonFx.JsonName("last_name")]
		public string LastName { get; set; }

		[JsonFx.JsonName("locale")]
		public string Locale { get; set; }

		[JsonFx.JsonName("nickname")]
		public string Nickname { get; set; }

		/// <summary>
		/// The key "timezone" is one word, while the property is TimeZone.
		/// </summary>
		[JsonFx.JsonName("timezone")]
		public string TimeZone { get; set; }

		[JsonFx.JsonName("website")]
		public string Website { get; set; }
	}
}
