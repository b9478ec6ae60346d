using App.Core;

namespace App.Service
{
	public class HttpUri
	{
		public HttpUri(string path, string domain, string protocol, bool needOAuth)
		{
			this.path = path;
			this.domain = domain;
			this.protocol = protocol;
			this.needOAuth = needOAuth;
		}
		/// <summary>
		/// Defaults come from the configured level domain and SSL flag, and OAuth is always
		/// required.
		/// </summary>
		public HttpUri(string path)
		{
			this.path = path;
			domain = App.Core.Core.LevelConfig.Domain;
			protocol = (App.Core.Core.Config.IsDomainSSL) ? "https" : "http";
			needOAuth = true;
		}

		public string path { get; protected set; }
		public string domain { get; protected set; }
		public string protocol { get; protected set; }
		public bool needOAuth { get; protected set; }
		public string urlPath { get { return URL.GenerateUrl(path, domain, protocol, needOAuth); } }
		public string oauthUrlPath { get { return string.Format("{0}://{1}/{2}", protocol, domain, path); } }
	}
}
