/*
 * Acts as a lazily initialised static locator for services. The first GetService call, or the
 * first after Initialize, creates a ServiceAndroidFactory and runs InitHandlers, which makes sure
 * a hidden GameObject exists for each of eighteen handler components. Every call then passes the
 * lookup of T to the factory. The factory created is ServiceAndroidFactory whatever the platform.
 */
using UnityEngine;

namespace Sollevik
{
    public static class Service
    {
        /// <summary>
        /// Cleared only by Initialize; while it is false, the next GetService rebuilds factory and
        /// repeats handler setup.
        /// </summary>
        private static bool initialized = false;
        private static IServiceFactory factory;

        public static T GetService<T>()
        {
            // The flag and factory are set before InitHandlers, so a GetService call made during
            // handler setup, for example from a component's Awake run by AddComponent, returns
            // through the new factory instead of entering setup again.
            if (!initialized)
            {
                initialized = true;
                factory = new ServiceAndroidFactory();
                InitHandlers();
            }
                
            // Setup happens at most once between calls to Initialize; later calls only ask the
            // factory.
            return factory.GetService<T>();
        }

        public static void Initialize()
        {            
            // Destroys nothing. The old factory is kept until the next GetService replaces it, and
            // handler objects still found by name are reused rather than duplicated.
            initialized = false;
        }

        /// <summary>
        /// Inits the handlers.
        /// </summary>
        private static void InitHandlers()
        {
            // PermissionHandler
            GameObject go = GameObject.Find("PermissionHandler");
            // Every block below follows this pattern: look up an object by name and, only when
            // none is found, create it, add the handler component, keep it across scene loads when
            // playing, and hide it from the Hierarchy window. Because of the lookup, a repeated
            // run adds no second copy.
            if (go == null)
            {
                go = new GameObject("PermissionHandler");
                go.AddComponent<PermissionHandler>();

                // DontDestroyOnLoad is only valid in play mode, so outside it the object is
                // created without being marked persistent.
                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                // HideInHierarchy only hides the object from the editor's Hierarchy window; it
                // stays active and can still be found by name.
                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // AuthorizationHandler
            go = GameObject.Find("AuthorizationHandler");
            if (go == null)
            {
                go = new GameObject("AuthorizationHandler");
                go.AddComponent<AuthorizationHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

			// AppProfilesHandler
			go = GameObject.Find("AppProfilesHandler");
			// Blocks run in the order written, and AddComponent calls the new component's Awake at
			// once, so each handler wakes before the next object is made.
			if (go == null)
			{
				go = new GameObject("AppProfilesHandler");
				go.AddComponent<AppProfilesHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// TermsHandler
			go = GameObject.Find("TermsHandler");
			if (go == null)
			{
				go = new GameObject("TermsHandler");
				go.AddComponent<TermsHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}



            // InheritCodeHandler
            go = GameObject.Find("InheritCodeHandler");
            if (go == null)
            {
                go = new GameObject("InheritCodeHandler");
                go.AddComponent<InheritCodeHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy;;
            }

			// FriendHandler
			go = GameObject.Find("FriendHandler");
			if (go == null)
			{
				go = new GameObject("FriendHandler");
				go.AddComponent<FriendHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// PurchaseHandler
			go = GameObject.Find("PurchaseHandler");
			if (go == null)
			{
				go = new GameObject("PurchaseHandler");
				go.AddComponent<PurchaseHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// PushHandler
			go = GameObject.Find("PushHandler");
			if (go == null)
			{
				go = new GameObject("PushHandler");
				go.AddComponent<PushHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// SnsHandler
			go = GameObject.Find("SnsHandler");
			if (go == null)
			{
				go = new GameObject("SnsHandler");
				go.AddComponent<SnsHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// UserHandler
			go = GameObject.Find("UserHandler");
			if (go == null)
			{
				go = new GameObject("UserHandler");
				go.AddComponent<UserHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

			// WalletHandler
			go = GameObject.Find("WalletHandler");
			if (go == null)
			{
				go = new GameObject("WalletHandler");
				go.AddComponent<WalletHandler>();

				if (Application.isPlaying)
				{
					GameObject.DontDestroyOnLoad(go);
				}

				go.hideFlags = HideFlags.HideInHierarchy;;
			}

            // WebViewHandler
            go = GameObject.Find("WebViewHandler");
            // An object that already exists under this name, for example one placed in the scene,
            // is left as it is and gains no component here.
            if (go == null)
            {
                go = new GameObject("WebViewHandler");
                go.AddComponent<WebViewHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // CommunityHandler
            go = GameObject.Find("CommunityHandler");
            if (go == null)
            {
                go = new GameObject("CommunityHandler");
                go.AddComponent<CommunityHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }
            // RmsHandler
            go = GameObject.Find("RmsHandler");
            if (go == null)
            {
                go = new GameObject("RmsHandler");
                go.AddComponent<RmsHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // AdminHandler
            go = GameObject.Find("AdminHandler");
            if (go == null)
            {
                go = new GameObject("AdminHandler");
                go.AddComponent<AdminHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // AgeVerificationHandler
            go = GameObject.Find("AgeVerificationHandler");
            if (go == null)
            {
                go = new GameObject("AgeVerificationHandler");
                go.AddComponent<AgeVerificationHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // AgreementHandler
            go = GameObject.Find("AgreementHandler");
            if (go == null)
            {
                go = new GameObject("AgreementHandler");
                go.AddComponent<AgreementHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }

            // LicenseHandler
            go = GameObject.Find("LicenseHandler");
            // To add a handler, copy a block and use the same name in Find and in the new
            // GameObject; if the names differ, each run adds another object.
            if (go == null)
            {
                go = new GameObject("LicenseHandler");
                go.AddComponent<LicenseHandler>();

                if (Application.isPlaying)
                {
                    GameObject.DontDestroyOnLoad(go);
                }

                go.hideFlags = HideFlags.HideInHierarchy; ;
            }
        }
    }
}
