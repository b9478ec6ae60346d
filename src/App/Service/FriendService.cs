using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// Follow list, follower list and recommended users, one page of a list.
	/// </summary>
	public class ResponseFriendList : CommonResponse
	{
		public List<Friend> list;
		public int last_page;
		public int total;
	}

	/// <summary>
	/// Reply of follow and unfollow: the player's follow count after the change.
	/// </summary>
	public class ResponseFollow : CommonResponse
	{
		public int follow_num;
	}

	/// <summary>
	/// Reply of a user search.
	/// </summary>
	public class ResponseFriendSearch : CommonResponse
	{
		public Friend user;
	}

	/// <summary>
	/// Reply of unit status: the leader rider a user shows to others.
	/// </summary>
	public class ResponseUnitStatus : CommonResponse
	{
		public UserRider leader_unit;
	}

	/// <summary>
	/// The help report: who used the player's rider since the last report.
	/// </summary>
	public class ResponseFriendReport : CommonResponse
	{
		public FriendReport friend_report;
	}

	public class FriendService : ServiceBase
	{
		/// <summary>True when the last follow or unfollow failed; FollowNum is then unchanged.</summary>
		public bool IsFollowError { get; protected set; }
		public int FollowNum { get; protected set; }
		public CommonResponse FriendThank { get; protected set; }
		public CommonResponse ThanksAll { get; protected set; }
		/// <summary>Null when the user was not found or the request failed.</summary>
		public UserRider UserLeaderRider { get; protected set; }
		/// <summary>Null when no user has the searched id or the request failed.</summary>
		public Friend Search { get; protected set; }
		public ResponseFriendReport FriendReportResponse { get; protected set; }
		public ResponseFriendList RecommendFriend { get; protected set; }

		public IEnumerator RequestFollow(int uid)
		{
			yield return RequestFollowChange("friend/follow", uid);
		}

		public IEnumerator RequestUnFollow(int uid)
		{
			yield return RequestFollowChange("friend/unfollow", uid);
		}

		private IEnumerator RequestFollowChange(string path, int uid)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("target_uid", uid.ToString());
			var client = new HttpClient<ResponseFollow>(path);
			yield return client.Execute(requestParams, false);

			var result = client.GetResult();
			IsFollowError = result == null || result.IsError;
			if (!IsFollowError)
			{
				FollowNum = result.follow_num;
			}
		}

		public IEnumerator RequestThank(int uid)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("target_uid", uid.ToString());
			var client = new HttpClient<CommonResponse>("friend/thank");
			yield return client.Execute(requestParams, false);
			FriendThank = client.GetResult();
		}

		public IEnumerator RequestThanksAll()
		{
			var client = new HttpClient<CommonResponse>("friend/thanksall");
			yield return client.Execute(null, false);
			ThanksAll = client.GetResult();
		}

		public IEnumerator RequestUnitStatus(int uid)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("target_uid", uid.ToString());
			var client = new HttpClient<ResponseUnitStatus>("friend/unitstatus");
			yield return client.Execute(requestParams, false);

			var result = client.GetResult();
			UserLeaderRider = (result == null || result.IsError) ? null : result.leader_unit;
		}

		public IEnumerator RequestSearch(long uid)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("target_uid", uid.ToString());
			var client = new HttpClient<ResponseFriendSearch>("friend/search");
			yield return client.Execute(requestParams, false);

			var result = client.GetResult();
			Search = (result == null || result.IsError) ? null : result.user;
		}

		public IEnumerator RequestReport()
		{
			var client = new HttpClient<ResponseFriendReport>("friend/report");
			yield return client.Execute(null, false);
			FriendReportResponse = client.GetResult();
		}

		public IEnumerator RequestRecommend()
		{
			var client = new HttpClient<ResponseFriendList>("friend/recommend");
			yield return client.Execute(null, false);
			RecommendFriend = client.GetResult();
		}

		/// <summary>
		/// One page of the follow list in the given sort order; the reply goes to onResult, null
		/// when nothing came back.
		/// </summary>
		public IEnumerator RequestFollows(int page, string order, Action<ResponseFriendList> onResult)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("page", page.ToString());
			requestParams.Add("order", order);
			yield return RequestList("friend/follows", requestParams, onResult);
		}

		public IEnumerator RequestFollowers(int page, Action<ResponseFriendList> onResult)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("page", page.ToString());
			yield return RequestList("friend/followers", requestParams, onResult);
		}

		private IEnumerator RequestList(string path, Dictionary<string, string> requestParams, Action<ResponseFriendList> onResult)
		{
			var client = new HttpClient<ResponseFriendList>(path);
			yield return client.Execute(requestParams, false);
			if (onResult != null)
			{
				onResult(client.GetResult());
			}
		}
	}
}
