// Unity engine stand-in: WWW and WWWForm over real HTTP (System.Net.Http); file:// URLs read the file.
// A request runs on a worker; the frame loop sees isDone once it has finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// Certificates this device trusts besides the system's (the host adds its local resource server's).
        public static readonly List<System.Security.Cryptography.X509Certificates.X509Certificate2> TrustedCertificates = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                errors == System.Net.Security.SslPolicyErrors.None || certificate != null && TrustedCertificates.Exists(c => c.Thumbprint == certificate.Thumbprint)
        });

        CancellationTokenSource m_Cancel;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        long m_Received, m_Length = -1;

        public WWW(string url) { InitWWW(url, null, (Dictionary<string, string>)null); }
        public WWW(string url, WWWForm form) { InitWWW(url, form.data, form.headers); }
        public WWW(string url, byte[] postData) { InitWWW(url, postData, (Dictionary<string, string>)null); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { InitWWW(url, postData, headers); }

        public string url { get; private set; }

        /// Starts (or starts again) the request.
        public void InitWWW(string url, byte[] postData, string[] iHeaders)
        {
            var headers = new Dictionary<string, string>();
            if (iHeaders != null)
                for (int i = 0; i + 1 < iHeaders.Length; i += 2) headers[iHeaders[i]] = iHeaders[i + 1];
            InitWWW(url, postData, headers);
        }

        void InitWWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (m_Cancel != null) m_Cancel.Cancel();
            this.url = url;
            m_Done = false; m_Bytes = new byte[0]; m_Error = null; m_Headers = new Dictionary<string, string>();
            m_Received = 0; m_Length = -1;
            var cancel = m_Cancel = new CancellationTokenSource();
            Interlocked.Increment(ref EngineLoop.s_PendingIo);
            Task.Run(async () =>
            {
                try { await Fetch(url, postData, headers, cancel.Token); }
                catch (OperationCanceledException) { if (!cancel.IsCancellationRequested) m_Error = "Request timeout"; }
                catch (Exception e) { m_Error = Message(e); }
                finally
                {
                    Interlocked.Decrement(ref EngineLoop.s_PendingIo);
                    if (!cancel.IsCancellationRequested) m_Done = true;
                }
            });
        }

        static string Message(Exception e)
        {
            while (e.InnerException != null) e = e.InnerException;
            return e.Message;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers, CancellationToken token)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                m_Error = "<url> malformed";
                return;
            }
            if (uri.IsFile)
            {
                var path = uri.LocalPath;
                if (!File.Exists(path)) { m_Error = "Couldn't open file " + path; return; }
                m_Bytes = File.ReadAllBytes(path);
                m_Received = m_Length = m_Bytes.Length;
                return;
            }
            var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            string contentType = null;
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var kv in headers)
                {
                    if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = kv.Value; continue; }
                    if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
            if (request.Content != null)
                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
            using (var response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
            {
                var h = new Dictionary<string, string>();
                h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var kv in response.Headers.Concat(response.Content.Headers))
                    h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
                m_Length = response.Content.Headers.ContentLength ?? -1;
                m_Headers = h;
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var ms = new MemoryStream())
                {
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        ms.Write(buffer, 0, n);
                        Interlocked.Add(ref m_Received, n);
                    }
                    m_Bytes = ms.ToArray();
                }
                if ((int)response.StatusCode >= 400) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public int bytesDownloaded { get { return (int)Interlocked.Read(ref m_Received); } }
        public string text
        {
            get
            {
                if (!m_Done) return "";
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }
        public float progress
        {
            get
            {
                if (m_Done) return 1f;
                long len = m_Length;
                return len > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref m_Received) / len) : 0f;
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (m_Done) t.LoadImage(m_Bytes);
                return t;
            }
        }

        public AssetBundle assetBundle { get { return m_Done && m_Error == null ? AssetBundle.LoadFromMemory(m_Bytes) : null; } }

        /// <summary>
        /// All four overloads ignore the version, hash and crc and download anew each time; Unity
        /// instead keeps a downloaded asset bundle in its cache under that version or hash and
        /// loads it from there on later calls.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url); }

        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s ?? "", Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) { return HttpUtility.UrlEncode(s ?? "", e); }
        public static string UnEscapeURL(string s) { return HttpUtility.UrlDecode(s ?? "", Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e) { return HttpUtility.UrlDecode(s ?? "", e); }

        public void Dispose()
        {
            if (m_Cancel != null && !m_Done) m_Cancel.Cancel();
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
        readonly List<string[]> m_Files = new List<string[]>();
        readonly List<byte[]> m_FileData = new List<byte[]>();
        readonly string m_Boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? ""))); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Files.Add(new[] { fieldName, fileName ?? "file.dat", mimeType ?? "application/octet-stream" });
            m_FileData.Add(contents ?? new byte[0]);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", m_Files.Count > 0 ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                    return Encoding.ASCII.GetBytes(string.Join("&", m_Fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
                var ms = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (var f in m_Fields)
                {
                    w("--" + m_Boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n");
                    ms.Write(f.Value, 0, f.Value.Length);
                    w("\r\n");
                }
                for (int i = 0; i < m_Files.Count; i++)
                {
                    w("--" + m_Boundary + "\r\nContent-Type: " + m_Files[i][2] + "\r\nContent-disposition: form-data; name=\"" + m_Files[i][0] + "\"; filename=\"" + m_Files[i][1] + "\"\r\n\r\n");
                    ms.Write(m_FileData[i], 0, m_FileData[i].Length);
                    w("\r\n");
                }
                w("--" + m_Boundary + "--");
                return ms.ToArray();
            }
        }
    }
}
