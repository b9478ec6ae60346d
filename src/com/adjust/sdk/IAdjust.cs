/*
 * Adjust SDK enums and an interface to start it with a config, track events, toggle it, and read
 * device IDs.
 */
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox = 0,
		Production
	}

	public enum AdjustLogLevel
	{
		/// <summary>
		/// Levels start at 1, so a zero-initialised AdjustLogLevel matches no member.
		/// </summary>
		Verbose = 1,
		Debug = 2,
		Info = 3,
		Warn = 4,
		Error = 5,
		Assert = 6,
		Suppress = 7,
	}

	public interface IAdjust
	{
		bool isEnabled();
		void onPause();
		void onResume();
		void setEnabled(bool enabled);
		void setOfflineMode(bool enabled);
		void start(AdjustConfig adjustConfig);
		void trackEvent(AdjustEvent adjustEvent);
		void setDeviceToken(string deviceToken);

		string getIdfa();
		void setReferrer(string referrer);
        void getGoogleAdId(Action<string> onDeviceIdsRead);
	}
}
