using System;
using System.Collections.Generic;
using JsonFx;

namespace Sollevik
{
	/// <summary>
	/// Base of the mock services, which answer without the platform. A call is answered with the
	/// mock reply held for its model type (JSON, set with SetReply); with none held it fails with
	/// NOT_FOUND, so a mock never grants more than what was set for it.
	/// </summary>
	public class MockService
	{
		private static readonly Dictionary<Type, string> replies = new Dictionary<Type, string>();

		public static void SetReply<T>(string json)
		{
			replies[typeof(T)] = json;
		}

		public static void ClearReplies()
		{
			replies.Clear();
		}

		protected void Call<T>(Action<T> onSuccess, Action<Error> onError)
		{
			string json;
			if (!replies.TryGetValue(typeof(T), out json))
			{
				if (onError != null)
				{
					onError(new Error(Error.NOT_FOUND, "no mock reply for " + typeof(T).Name));
				}
				return;
			}

			T result;
			try
			{
				result = JsonReader.Deserialize<T>(json);
			}
			catch (Exception e)
			{
				if (onError != null)
				{
					onError(new Error(e));
				}
				return;
			}
			if (onSuccess != null)
			{
				onSuccess(result);
			}
		}

		protected void CallList<T>(Action<ModelList<T>> onSuccess, Action<Error> onError)
		{
			Call<ModelList<T>>(onSuccess, onError);
		}
	}
}
