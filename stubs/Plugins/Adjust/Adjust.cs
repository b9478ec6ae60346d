// Stand-in for the Adjust SDK (com.adjust.sdk, Unity side): nothing is sent anywhere; Adjust keeps
// the config it was started with and the events it was asked to track.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public AdjustLogLevel? LogLevel { get; private set; }
		public long[] AppSecret { get; private set; }

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			LogLevel = logLevel;
		}

		public void setAppSecret(long secretId, long info1, long info2, long info3, long info4)
		{
			AppSecret = new long[] { secretId, info1, info2, info3, info4 };
		}
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
			EventToken = eventToken;
		}

		public string EventToken { get; private set; }
		public double? Revenue { get; private set; }
		public string Currency { get; private set; }

		public void setRevenue(double amount, string currency)
		{
			Revenue = amount;
			Currency = currency;
		}
	}

	public static class Adjust
	{
		/// <summary>The config of the last start call, null before it.</summary>
		public static AdjustConfig StartedConfig { get; private set; }

		/// <summary>Every event handed to trackEvent, in order.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void start(AdjustConfig adjustConfig)
		{
			StartedConfig = adjustConfig;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			TrackedEvents.Add(adjustEvent);
		}
	}
}
