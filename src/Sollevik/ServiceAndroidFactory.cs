using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik
{
	/// <summary>
	/// Serves the platform services on Android. Each service is created once and handed out again
	/// on later requests. Services the SDK answers without the platform come as the mock services;
	/// the others talk to the platform's native side.
	/// </summary>
	public class ServiceAndroidFactory : IServiceFactory
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public T GetService<T>()
		{
			object service;
			if (!services.TryGetValue(typeof(T), out service))
			{
				service = Create(typeof(T));
				if (service == null)
				{
					Debug.LogError("Service not found: " + typeof(T).Name);
					return default(T);
				}
				services.Add(typeof(T), service);
			}
			return (T)service;
		}

		private static object Create(Type type)
		{
			// 端末側 (native)
			if (type == typeof(IPlatform)) return new PlatformAndroidService();
			if (type == typeof(IAuthorizationService)) return new AuthorizationAndroidService();
			if (type == typeof(IPurchaseService)) return new PurchaseAndroidService();
			if (type == typeof(IAgeVerificationService)) return new AgeVerificationAndroidService();
			if (type == typeof(IActionLogService)) return new ActionLogAndroidService();
			if (type == typeof(IInheritCodeService)) return new InheritCodeAndroidService();
			// モック
			if (type == typeof(ITermsService)) return new TermsMockService();
			if (type == typeof(IUserService)) return new UserMockService();
			if (type == typeof(IWalletService)) return new WalletMockService();
			if (type == typeof(IWebViewService)) return new WebViewMockService();
			return null;
		}
	}
}
