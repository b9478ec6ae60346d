/*
 * Holds the SDK settings, mapped to and from JSON keys through JsonName attributes. ToDictionary
 * flattens them into a string map, and Clone makes a field-by-field copy.
 */
using System;
using System.Collections.Generic;
using JsonFx;

public class SdkConfig : ICloneable {
	/// <summary>
	/// UseKinesis starts as true, so it stays on unless something sets it to false later.
	/// </summary>
	public SdkConfig()
	{
		this.UseKinesis = true;
	}

	[JsonName("version")]
	public string Version {
		get;
		set;
	}

	[JsonName("applicationId")]
	public string ApplicationId {
		get;
		set;
	}
	
	[JsonName("store")]
	public string Store {
		get;
		set;
	}

	[JsonName("providerId")]
	public string ProviderId {
		get;
		set;
	}
	
	[JsonName("useKinesis")]
	public bool UseKinesis {
		get;
		set;
	}
	
	[JsonName("bridgeMode")]
	public string BridgeMode {
		get;
		set;
	}
	
	[JsonName("region")]
	public string Region {
		get;
		set;
	}
	
	[JsonName("apiKey")]
	public string ApiKey {
		get;
		set;
	}
	
	[JsonName("urlScheme")]
	public string UrlScheme {
		get;
		set;
	}
	
	[JsonName("gcmSenderId")]
	public string GcmSenderId {
		get;
		set;
	}

	[JsonName("gcmApiKey")]
	public string GcmApiKey {
		get;
		set;
	}

	[JsonName("encrypted")]
	public bool Encrypted {
		get;
		set;
	}

	/// <summary>
	/// Every one of the twelve keys is always present. A string property that is null is stored as
	/// a null value, not left out.
	/// </summary>
	public Dictionary<string, string> ToDictionary() {
		var dict = new Dictionary<string, string>();
		dict.Add ("version", Version);
		dict.Add ("applicationId", ApplicationId);
		dict.Add ("store", Store);
		// bool.ToString gives "True" or "False", so ToLower turns them into the JSON-style "true"
		// or "false".
		dict.Add ("useKinesis", UseKinesis.ToString().ToLower());
		dict.Add ("providerId", ProviderId);
		dict.Add ("bridgeMode", BridgeMode);
		dict.Add ("region", Region);
		dict.Add ("apiKey", ApiKey);
		dict.Add ("urlScheme", UrlScheme);
		dict.Add ("gcmSenderId", GcmSenderId);
		dict.Add ("gcmApiKey", GcmApiKey);
		dict.Add ("encrypted", Encrypted.ToString().ToLower());

		return dict;
	}

	/// <summary>
	/// Strings are immutable and the other fields are bools, so the copy shares no changeable state
	/// with the source. The result comes back as object, and callers must cast it to SdkConfig.
	/// </summary>
	public object Clone() {
		return new SdkConfig () {
			Version = this.Version,
			ApplicationId = this.ApplicationId,
			Store = this.Store,
			UseKinesis = this.UseKinesis,
			ProviderId = this.ProviderId,
			BridgeMode = this.BridgeMode,
			Region = this.Region,
			ApiKey = this.ApiKey,
			UrlScheme = this.UrlScheme,
			GcmSenderId = this.GcmSenderId,
			GcmApiKey = this.GcmApiKey,
			Encrypted = this.Encrypted
		};
	}
}
