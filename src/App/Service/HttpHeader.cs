/*
 * Hashtable of header names to values; ToString writes one key:value line per entry, in the
 * table's unordered enumeration order.
 */
using System.Collections;

namespace App.Service
{
	/// <summary>
	/// HTTPのHeader管理クラス
	/// </summary>
	public class HttpHeader : Hashtable
	{
		public HttpHeader() : base()
		{
		}

		public override string ToString()
		{
			string result = string.Empty;

			foreach (DictionaryEntry pair in this)
			{
				result += pair.Key + ":" + pair.Value + "\n";
			}

			return result;
		}
	}
}
