using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace App.Core
{
	/// <summary>
	/// Signs API requests the OAuth 1.0 way (HMAC-SHA1): the method, the URL without its query and
	/// every parameter (query, post data and the oauth_ values) make the base string, signed with the
	/// consumer secret and the token secret. Without a token (before cert) only the consumer signs.
	/// </summary>
	public class Auth
	{
		private const string SignatureMethod = "HMAC-SHA1";
		private const string Version = "1.0";
		private const string Unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~";

		/// <summary>
		/// Returns the Authorization header value: OAuth oauth_consumer_key="...", ..., oauth_signature="...".
		/// </summary>
		public string GenerateAuthorizationHeader(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod, Dictionary<string, string> parameters)
		{
			var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal);
			oauth["oauth_consumer_key"] = consumerKey ?? string.Empty;
			oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
			oauth["oauth_signature_method"] = SignatureMethod;
			oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
			oauth["oauth_version"] = Version;
			if (!string.IsNullOrEmpty(token))
			{
				oauth["oauth_token"] = token;
			}

			string baseString = GenerateSignatureBase(url, httpMethod, parameters, oauth);
			string key = UrlEncode(consumerSecret ?? string.Empty) + "&" + UrlEncode(tokenSecret ?? string.Empty);
			string signature;
			using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
			{
				signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
			}
			oauth["oauth_signature"] = signature;

			return "OAuth " + string.Join(", ", oauth.Select(kv => string.Format("{0}=\"{1}\"", UrlEncode(kv.Key), UrlEncode(kv.Value))).ToArray());
		}

		/// <summary>
		/// METHOD&amp;url&amp;params, each part encoded; the parameters sorted by encoded name, then value.
		/// </summary>
		public static string GenerateSignatureBase(Uri url, string httpMethod, Dictionary<string, string> parameters, IDictionary<string, string> oauth)
		{
			var all = new List<KeyValuePair<string, string>>();
			foreach (var kv in oauth)
			{
				all.Add(new KeyValuePair<string, string>(UrlEncode(kv.Key), UrlEncode(kv.Value)));
			}
			if (parameters != null)
			{
				foreach (var kv in parameters)
				{
					all.Add(new KeyValuePair<string, string>(UrlEncode(kv.Key), UrlEncode(kv.Value ?? string.Empty)));
				}
			}
			string query = url.Query.TrimStart('?');
			if (query.Length > 0)
			{
				foreach (string pair in query.Split('&'))
				{
					string[] kv = pair.Split(new[] { '=' }, 2);
					all.Add(new KeyValuePair<string, string>(
						UrlEncode(Uri.UnescapeDataString(kv[0])),
						UrlEncode(kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty)));
				}
			}
			string normalized = string.Join("&", all
				.OrderBy(kv => kv.Key, StringComparer.Ordinal)
				.ThenBy(kv => kv.Value, StringComparer.Ordinal)
				.Select(kv => kv.Key + "=" + kv.Value).ToArray());

			string normalizedUrl = string.Format("{0}://{1}{2}{3}", url.Scheme, url.Host,
				url.IsDefaultPort ? string.Empty : ":" + url.Port, url.AbsolutePath);

			return (httpMethod ?? "GET").ToUpperInvariant() + "&" + UrlEncode(normalizedUrl) + "&" + UrlEncode(normalized);
		}

		/// <summary>
		/// RFC 3986 percent-encoding of UTF-8 bytes: unreserved characters stay, every other byte is %XX.
		/// </summary>
		public static string UrlEncode(string value)
		{
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(value))
			{
				if (Unreserved.IndexOf((char)b) >= 0)
				{
					sb.Append((char)b);
				}
				else
				{
					sb.AppendFormat("%{0:X2}", b);
				}
			}
			return sb.ToString();
		}
	}
}
