using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Sollevik
{
	/// <summary>
	/// Log lines of the SDK, all tagged [Sollevik]. Buzz marks a call answered by a mock service
	/// with the name of the calling method.
	/// </summary>
	public static class Logger
	{
		private const string Tag = "[Sollevik]";

		public static void Buzz()
		{
			var frame = new StackFrame(1);
			var method = frame.GetMethod();
			string name = method != null ? method.DeclaringType.Name + "." + method.Name : "?";
			UnityEngine.Debug.Log(Tag + " mock " + name);
		}

		public static void Log(string label, string message)
		{
			UnityEngine.Debug.Log(Tag + " " + label + ": " + message);
		}

		public static void Request(string path, Dictionary<string, object> parameters)
		{
			var sb = new StringBuilder();
			if (parameters != null)
			{
				foreach (var kv in parameters)
				{
					sb.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
				}
			}
			UnityEngine.Debug.Log(Tag + " request " + path + " " + sb.ToString().TrimEnd());
		}
	}
}
