/*
 * Groups three string constants that serve as credential type identifiers.
 */
using UnityEngine;
using Sollevik;

namespace Sollevik
{
	public sealed class CredentialType
	{
		public const string AndroidId = "udid-android_id";

		public const string SimSerialNumber = "udid-sim_serial_number";

		public const string Uiid = "uiid";
	}
}
