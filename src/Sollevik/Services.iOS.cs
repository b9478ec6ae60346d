/*
 * Bridges the inherit-code service to native iOS functions linked into the app through
 * "__Internal". Each method acts only on an iPhone player: it subscribes the callbacks to static
 * InheritCodeHandler events, serialises the arguments as a JSON array and calls the native
 * function. On any other platform it does nothing and no callback fires.
 */
using UnityEngine;
using JsonFx;
using System.Runtime.InteropServices;
using System;
using Sollevik;

namespace Sollevik
{
	public class InheritCodeIosService : IInheritCodeService
	{
		[DllImport("__Internal")]
		private static extern void SY_InheritCode_CreateWithPassword(string json);

		[DllImport("__Internal")]
		private static extern void SY_InheritCode_UpdatePassword(string json);

		public InheritCodeIosService()
		{

		}

		public void CreateWithPassword(string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// Subscriptions are added with += and not removed here, so repeated calls stack
				// more handlers on the same events.
				InheritCodeHandler.didCreateWithPasswordEvent += onSuccess;
				InheritCodeHandler.didFailEvent += onError;

				object[] argv =
				{
					password 
				};

				string json = JsonWriter.Serialize(argv);

				SY_InheritCode_CreateWithPassword(json);
			}
		}

		public void UpdatePassword(string inhertCode, string password, Action<InheritCode> onSuccess, Action<Error> onError)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				InheritCodeHandler.didResetPasswordEvent += onSuccess;
				InheritCodeHandler.didFailEvent += onError;

				object[] argv =
				{
					inhertCode,
					password 
				};

				string json = JsonWriter.Serialize(argv);

				SY_InheritCode_UpdatePassword(json);
			}
		}
	}
}
