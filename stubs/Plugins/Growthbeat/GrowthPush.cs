// Stand-in for the Growthbeat SDK's Growth Push client (GrowthPush): no push service is reached;
// the single instance keeps what it was initialized with, the sender id it was asked for a token
// with, the tags set and the events tracked.
using System.Collections.Generic;

public class GrowthPush
{
	public enum Environment
	{
		Unknown = 0,
		Development = 1,
		Production = 2,
	}

	private static GrowthPush instance = new GrowthPush();

	public static GrowthPush GetInstance()
	{
		return instance;
	}

	public string ApplicationId { get; private set; }
	public string CredentialId { get; private set; }
	public Environment InitializedEnvironment { get; private set; }
	public bool Initialized { get; private set; }
	public string SenderId { get; private set; }
	public int BadgeClears { get; private set; }
	public readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
	public readonly List<KeyValuePair<string, string>> Events = new List<KeyValuePair<string, string>>();

	public void Initialize(string applicationId, string credentialId, Environment environment)
	{
		ApplicationId = applicationId;
		CredentialId = credentialId;
		InitializedEnvironment = environment;
		Initialized = true;
	}

	public void RequestDeviceToken(string senderId)
	{
		SenderId = senderId;
	}

	public void ClearBadge()
	{
		BadgeClears++;
	}

	public void SetTag(string name, string value)
	{
		Tags[name] = value;
	}

	public void TrackEvent(string name, string value)
	{
		Events.Add(new KeyValuePair<string, string>(name, value));
	}
}
