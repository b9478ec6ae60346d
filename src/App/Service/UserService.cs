/*
 * Requests for user data: loading, profile lookup, creation, profile edits, inherit, reset, the
 * open flag and a coin refresh. Each coroutine builds optional parameters, executes an HttpClient
 * on a user/ path and, for most endpoints, stores the typed result in a property.
 * RequestChangeNickname, RequestChangeComment, RequestUseIcon and RequestChangeFavorite all share
 * ResponseCommon, so only the last one to finish can be read. RequestInherit and RequestReset
 * never read their result. The response classes below describe the JSON each endpoint returns.
 */
using System.Collections.Generic;
using System.Collections;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// エンブレム更新リスト
	/// </summary>
	public class UpdateEmblems
	{
		/// <summary>
		/// Three groups of emblems, named enhance, inherit and unequip.
		/// </summary>
		public List<UserEmblem> enhance;
		public List<UserEmblem> inherit;
		public List<UserEmblem> unequip;
	}

	public class UserService : ServiceBase
	{
		public ResponseUser ResponseLoad{ get; protected set; }
		public ResponseProfile ResponseProfile{ get; protected set; }
		public CommonResponse ResponseOpen{ get; protected set; }
		public ResponseCoin ResponseCoin{ get; protected set; }
		public CommonResponse ResponseCommon{ get; protected set; }

		/**
		 * create で生成したユーザーのUID
		 */
		public long CreateUserUid{ get; protected set; }

		public IEnumerator RequestLoad()
		{
			var client = new HttpClient<ResponseUser>("user/load");
			var datas = new System.Collections.Generic.Dictionary<string, string> ();
			// Unity's genuine check and its availability are sent as "1" or "0" strings.
			datas.Add ("genuine", UnityEngine.Application.genuine ? "1" : "0");
			datas.Add ("genuine_check_available", UnityEngine.Application.genuineCheckAvailable ? "1" : "0");
			yield return client.Execute (datas);
			var result = client.GetResult ();
			// Both branches store result, so ResponseLoad ends up equal to it whether it is null
			// or not.
			if (result != null)
			{
				ResponseLoad = result;
			}
			else
			{
				ResponseLoad = null;
			}
		}

		public IEnumerator RequestProfile(int targetUid)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add("target_uid", targetUid.ToString());

			var client = new HttpClient<ResponseProfile>("user/profile");
			yield return client.Execute(reqParams);

			this.ResponseProfile = client.GetResult();
		}

		public IEnumerator RequestCreate()
		{
			var client = new HttpClient<ResponseCreate>("user/create");
			yield return client.Execute ();

			var result = client.GetResult ();
			// On a null or error response CreateUserUid keeps its previous value, which is 0 if
			// creation never succeeded.
			if ((result == null) ||
				(result.IsError)) {
				yield break;
			}

			// Only this path sets CreateUserUid, from the uid in the create response.
			CreateUserUid = result.uid;
		}

		public IEnumerator RequestChangeNickname(string nickname)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add ("nickname", nickname);
			var client = new HttpClient<CommonResponse>("user/changeNickname");
			yield return client.Execute (reqParams);

			// ResponseCommon is shared with the other profile-edit requests and is overwritten
			// here.
			ResponseCommon = client.GetResult ();
		}

		public IEnumerator RequestChangeComment(string comment)
		{
			var reqParams = new System.Collections.Generic.Dictionary<string, string>();
			reqParams.Add("comment", comment);
			var client = new HttpClient<CommonResponse>("user/changeComment");
			yield return client.Execute(reqParams);

			ResponseCommon = client.GetResult ();
		}

		public IEnumerator RequestUseIcon(int newIconId)
		{
			var sendParam = new Dictionary<string, string>();
			sendParam.Add ("icon_id", newIconId.ToString());

			var client = new HttpClient<CommonResponse>("user/useicon");
			yield return client.Execute (sendParam);

			ResponseCommon = client.GetResult ();
		}

		public IEnumerator RequestChangeFavorite(int favoriteId)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add ("favorite_id", favoriteId.ToString ());

			var client = new HttpClient<CommonResponse>("user/changefavorite");
			yield return client.Execute (requestParams);

			ResponseCommon = client.GetResult ();
		}

		public IEnumerator RequestInherit (string guid)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add ("guid", guid);

			var client = new HttpClient<CommonResponse>("user/inherit");
			// The response is not stored, so callers cannot check the outcome through this
			// service.
			yield return client.Execute (requestParams);
		}

		// 最初からやり直す
		public IEnumerator RequestReset ()
		{
			var client = new HttpClient<CommonResponse>("user/reset");
			// Like RequestInherit, this leaves no result property to inspect.
			yield return client.Execute ();
		}

		// 図鑑を見たよー
		public IEnumerator RequestOpen ()
		{
			var client = new HttpClient<CommonResponse>("user/open");
			yield return client.Execute ();

			// Stored in its own property, apart from ResponseCommon.
			ResponseOpen = client.GetResult ();
		}

		// 所持COINの再計算
		public IEnumerator RequestCoinRefresh ()
		{
			var client = new HttpClient<ResponseCoin>("user/coinrefresh");
			yield return client.Execute ();

			this.ResponseCoin = client.GetResult();
		}
	}

	/**
	 * ユーザーロードのレスポンス
	 */
	public class ResponseUser : CommonResponse
	{
		public User user;
		public List<UserRider> units;
		public List<Deck> decks;
		public List<UserEmblem> emblems;
		public List<UserItem> items;
		public List<UserIcon> icons;
		public List<UserBgm> bgms;
		public List<UserArea> areas;
		public List<UserStage> stages;
		public List<UserFeature> features;
		public List<UserPaycoin> paycoins;
		/// <summary>
		/// Shop ids, given as plain integers rather than UserShop objects.
		/// </summary>
		public List<int> shop_ids_for_popup;
		public List<UserItemCreateHistory> item_create_histories;
		public List<UserEmblemCreateHistory> emblem_create_histories;
		public WhatsNew whats_new;
		// クレジットで重要なお知らせ
		public int last_news_id;
		/// <summary>
		/// A single GashaChoice object.
		/// </summary>
		public GashaChoice choice_gasha;
		public List<ImportantNews> important_news_ids;
	}

	/**
	 * プロフィールのレスポンス
	 */
	public class ResponseProfile : CommonResponse
	{
		public UserProfile profile;
	}

	/**
	 * ユーザー作成のレスポンス
	 */
	public class ResponseCreate : CommonResponse
	{
		public bool result;
		public long uid;
	}

	/**
	 * COIN再計算のレスポンス
	 */
	public class ResponseCoin : CommonResponse
	{
		public int coin;
		public int pay_coin;
		public int free_coin;
	}
}
