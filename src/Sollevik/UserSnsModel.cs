/*
 * Holds a linked social-account record. Profile and credential data arrive as loose dictionaries
 * keyed by JSON name. The typed CredentialsObj has no JsonName attribute, and the token accessors
 * read only that object. It must therefore be assigned before HasValidToken, getToken or
 * getTokenSecret is called, or they throw NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace Sollevik
{
	public class UserSNS
	{
		public UserSNS ()
		{

		}

		[JsonFx.JsonName("guid")]
		public string Guid { get; set; }

		[JsonFx.JsonName("provider")]
		public string Provider { get; set; }

		[JsonFx.JsonName("external_uid")]
		public string ExternalUid { get; set; }

		[JsonFx.JsonName("nickname")]
		public string Nickname { get; set; }

		[JsonFx.JsonName("profile")]
		public Dictionary<string, object> Profile { get; set;}

		[JsonFx.JsonName("credential")]
		public Dictionary<string, object> Credential { get; set; }

		public UserSNSModel.Credential CredentialsObj { get; set; }

		/// <summary>
		/// Only a null Token counts as invalid, so an empty string still passes.
		/// </summary>
		public bool HasValidToken ()
		{
			return CredentialsObj.Token != null;
		}

		public string getToken ()
		{
			return CredentialsObj.Token;
		}

		public string getTokenSecret ()
		{
			return CredentialsObj.Secret;
		}
	}
}

namespace Sollevik.UserSNSModel
{
	public class Credential
	{
		public Credential ()
		{
		}

		/// <summary>
		/// Token and Secret map the "token" and "secret" JSON keys.
		/// </summary>
		[JsonFx.JsonName("token")]
		public string Token { get; set; }

		[JsonFx.JsonName("secret")]
		public string Secret { get; set; }
	}
}
