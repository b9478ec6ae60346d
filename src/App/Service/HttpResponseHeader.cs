/*
 * Wraps a header dictionary keyed by upper-case names and parses status, date, content type,
 * length and error message from it once, in the constructor. The static failure headers carry an
 * empty dictionary and a preset StatusCode, so their StatusNumber stays -1 and HasHeader is false.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace App.Service
{
	public class HttpResponseHeader
	{
		Dictionary<string, string> mDict;

		/// <summary>
		/// Each read builds a new instance, and the initializer replaces the Unknown code that
		/// parsing the empty dictionary produced.
		/// </summary>
		public static HttpResponseHeader ConnectionFailed { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = ErrorCode.RequestTimeout }; } }
		public static HttpResponseHeader ConnectionAbort { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = ErrorCode.RequestTimeout }; } }
		public static HttpResponseHeader ParserFailed { get { return new HttpResponseHeader(new Dictionary<string, string>()) { StatusCode = ErrorCode.ParserFailed }; } }
		public Dictionary<string, string> HeaderDict { get { return mDict; } }

		public int StatusNumber { get; protected set; }
		public ErrorCode StatusCode { get; protected set; }
		public string ContentType { get; protected set; }
		public int ContentLength { get; protected set; }
		public string Date { get; protected set; }
		public string ErrorMessage { get; protected set; }

		public bool HasHeader { get { return mDict != null && mDict.Count > 0; } }

		public HttpResponseHeader(Dictionary<string, string> dict)
		{
			mDict = dict;
			// A thrown parse error is swallowed and leaves the later properties unset; for
			// example, a non-numeric CONTENT-LENGTH leaves ContentLength 0 and ErrorMessage null.
			try
			{
				string statusString;
				dict.TryGetValue("STATUS", out statusString);
				StatusCode = ParseStatusCode(statusString);
				StatusNumber = ParseStatusNumber(statusString);
				string date;
				dict.TryGetValue("DATE", out date);
				Date = date;
				string contentType;
				dict.TryGetValue("CONTENT-TYPE", out contentType);
				ContentType = contentType;
				string contentLength;
				dict.TryGetValue("CONTENT-LENGTH", out contentLength);
				ContentLength = string.IsNullOrEmpty(contentLength) ? 0 : int.Parse(contentLength);
				string errorMessagem;
				dict.TryGetValue("ERROR-MESSAGE", out errorMessagem);
				ErrorMessage = errorMessagem;
			}
			catch { }
		}

		public bool CheckContentLength(int downloadSize)
		{
			// Zero on either side is treated as an unknown length, so the check passes.
			if (ContentLength == 0 || downloadSize == 0)
				return true;
			else return ContentLength == downloadSize;
		}

		public override string ToString()
		{
			var str = string.Empty;
			foreach (var pair in mDict)
				str += pair.Key + ":" + pair.Value + ",";
			return str;
		}

		/// <summary>
		/// Returns the first space-separated token that parses as an int, or -1 if there is none;
		/// "HTTP/1.1 404 Not Found" gives 404, because "HTTP/1.1" is not an integer.
		/// </summary>
		public static int ParseStatusNumber(string str)
		{
			if (string.IsNullOrEmpty(str)) return -1;
			var headers = str.Split(' ');
			var tmp = 0;
			var codeStr = Array.Find(headers, (a) => { return int.TryParse(a, out tmp); });
			if (string.IsNullOrEmpty(codeStr)) return -1;
			return int.Parse(codeStr);
		}

		public static ErrorCode ParseStatusCode(string str)
		{
			var statusNumber = ParseStatusNumber(str);
			if (statusNumber == -1) return ErrorCode.Unknown;
			// Any number is cast, even one that ErrorCode has no named member for.
			return (ErrorCode)Enum.ToObject(typeof(ErrorCode), statusNumber);
		}
	}
}
