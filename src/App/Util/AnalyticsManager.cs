using UnityEngine;
using com.adjust.sdk;
using Sollevik;

namespace App.Util 
{
	public class AnalyticsManager : Singleton<AnalyticsManager>
	{
		protected SdkConfig sdkConfig;

		private const string currencyCode = "JPY";

		[SerializeField]
		private long adjustAppSecretId;

		[SerializeField]
		private string adjustAppTokenIos = string.Empty;

		[SerializeField]
		private string adjustAppTokenAndroid = string.Empty;

		[SerializeField]
		private string adjustEventSalesIos = string.Empty;

		[SerializeField]
		private string adjustEventSalesAndroid = string.Empty;

		[SerializeField]
		private string adjustEventTutorialIos = string.Empty; 

		[SerializeField]
		private string adjustEventTutorialAndroid = string.Empty;

		[SerializeField]
		private long[] adjustAppSecretInfosIos = new long[5];

		[SerializeField]
		private long[] adjustAppSecretInfosAndroid = new long[5];

		private void Awake() 
		{
			sdkConfig = ConfigUtility.GetSdk();
			AdjustEnvironment adjustEnv;
			if (sdkConfig.BridgeMode == "sandbox") {
				adjustEnv = AdjustEnvironment.Sandbox;
			} else {
				adjustEnv = AdjustEnvironment.Production;
			}

			string adjustAppToken = string.Empty;
			long[] adjustAppSecretInfos = new long[5];
#if UNITY_IPHONE
			adjustAppToken = adjustAppTokenIos;
			adjustAppSecretInfos = adjustAppSecretInfosIos;	
#elif UNITY_ANDROID
			adjustAppToken = adjustAppTokenAndroid;
			adjustAppSecretInfos = adjustAppSecretInfosAndroid;
#endif

			var adjustConfig = new AdjustConfig (adjustAppToken, adjustEnv);
			adjustConfig.setLogLevel (AdjustLogLevel.Verbose);
			adjustConfig.setAppSecret (adjustAppSecretId, adjustAppSecretInfos [1], adjustAppSecretInfos [2], adjustAppSecretInfos [3], adjustAppSecretInfos [4]);
			Adjust.start (adjustConfig);
		}

		/// <summary>
		/// 売上イベント送信
		/// </summary>
		/// <param name="price">価格</param>
		public void SendEventSales(double price) {
			AdjustEvent adjustEvent = null;

#if UNITY_IPHONE
			adjustEvent = new AdjustEvent(adjustEventSalesIos);
#elif UNITY_ANDROID
			adjustEvent = new AdjustEvent(adjustEventSalesAndroid);
#endif
			adjustEvent.setRevenue (price, currencyCode);
			Adjust.trackEvent (adjustEvent);
		}

		/// <summary>
		/// チュートリアル完了送信
		/// </summary>
		public void SendEventTutorial() {
			AdjustEvent adjustEvent = null;
#if UNITY_IPHONE
			adjustEvent = new AdjustEvent(adjustEventTutorialIos);
#elif UNITY_ANDROID
			adjustEvent = new AdjustEvent(adjustEventTutorialAndroid);
#endif
			Adjust.trackEvent (adjustEvent);
		}
	}
}
