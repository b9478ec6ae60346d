/*
 * Holds one application profile reply as JsonFx reads it, each property filled from the JSON key
 * named in its JsonName attribute.
 */
using System.Collections.Generic;

namespace Sollevik
{
	/// <summary>
	/// The profile an account shows inside one application.
	/// </summary>
	public class AppProfile : Model
	{
		public AppProfile ()
		{
		}

		[JsonFx.JsonName("guid")]
		public string Guid { get; set; }

		[JsonFx.JsonName("app_id")]
		public string AppId { get; set; }

		[JsonFx.JsonName("level")]
		public string Level { get; set; }

		[JsonFx.JsonName("nickname")]
		public string Nickname { get; set; }

		[JsonFx.JsonName("url")]
		public string Url { get; set; }

		[JsonFx.JsonName("avatar_url")]
		public string AvatarUrl { get; set; }

		[JsonFx.JsonName("birthday")]
		public string Birthday { get; set; }

		/// <summary>
		/// The free entries beyond the fixed fields. Unlike ModelList, the constructor sets no
		/// empty list here.
		/// </summary>
		[JsonFx.JsonName("params")]
		public List<AppProfileModel.Param> Params { get; set; }
	}
}
