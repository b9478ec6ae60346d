using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// Achievement lists by kind. Each kind is fetched once and kept until CacheClear; the regular
	/// list also brings the event achievements (is_event 1), which are kept apart as Events.
	/// </summary>
	public class AchievementService : ServiceBase
	{
		public enum Type
		{
			Regular,
			Daily,
			Guild,
		}

		public class ResponseAchievementList : CommonResponse
		{
			public List<Achievement> list;
		}

		public List<Achievement> Regulars { get; protected set; }
		public List<Achievement> Events { get; protected set; }
		public List<Achievement> Dailies { get; protected set; }
		public List<Achievement> Guilds { get; protected set; }

		public AchievementService()
		{
			CacheClear();
		}

		public bool IsCache(Type type)
		{
			switch (type)
			{
				case Type.Regular: return Regulars != null;
				case Type.Daily: return Dailies != null;
				case Type.Guild: return Guilds != null;
			}
			return false;
		}

		public void CacheClear()
		{
			Regulars = null;
			Events = null;
			Dailies = null;
			Guilds = null;
		}

		/// <summary>
		/// The type parameter is the enum name in lower case. On a missing or error reply the kept
		/// lists stay as they were.
		/// </summary>
		public IEnumerator RequestList(Type type)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("type", type.ToString().ToLower());

			var client = new HttpClient<ResponseAchievementList>("achievement/list");
			yield return client.Execute(requestParams, false);

			var result = client.GetResult();
			if (result == null || result.IsError)
			{
				yield break;
			}
			var list = result.list ?? new List<Achievement>();

			switch (type)
			{
				case Type.Regular:
					Regulars = list.FindAll(x => x.is_event == 0);
					Events = list.FindAll(x => x.is_event != 0);
					break;
				case Type.Daily:
					Dailies = list;
					break;
				case Type.Guild:
					Guilds = list;
					break;
			}
		}
	}
}
