/*
 * Runs the feature requests for one feature id, some with a rival id too, and keeps each reply in
 * a property for the caller to read once the coroutine ends. Every public request builds its
 * parameters with Params and goes through Request, whose callback overwrites exactly one property.
 * Gvg rescue start and cancel share GvgRescueSelect, and the plain rescue request reply goes to
 * Common. The two contributions replies can be turned into RivalInfoPopupData for the rival popup.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// Feature (event) quests: the guild battle (Gvg) portal, rescues and results, the guild
	/// challenge (Gc) floors and supplies, and the feature news. Each request keeps its last reply
	/// in the property of the same name, null when nothing came back.
	/// </summary>
	public class FeatureService : ServiceBase
	{
		/// <summary>What the rival info popup shows: the rival and who has damaged it.</summary>
		public class RivalInfoPopupData
		{
			public int featureId;
			/// <summary>
			/// Null when built from a guild challenge contributions reply, which carries only the
			/// rival id.
			/// </summary>
			public UserFeatureRival rival;
			public int rivalId;
			/// <summary>
			/// Left at 0 by the guild challenge ToPopupData; only the rescue contributions reply
			/// sends this value.
			/// </summary>
			public int rivalDefeatedHealth;
			public List<UserFeatureContribution> contributions;
		}

		public class ResponseUserFeature : CommonResponse
		{
			public UserFeature user_feature;
		}

		public class ResponseGvgPortal : ResponseUserFeature
		{
			public GuildBoard guild_board;
			public List<GuildAbility> guild_abilities;
			public GvgMatch.MatchStatus prev_match_status;
		}

		public class ResponseGcLoad : ResponseUserFeature
		{
			/// <summary>A rival met but not yet confirmed by the player; 0 when none.</summary>
			public int unconfirmed_rival_id;

			public bool HasUnconfirmedRival()
			{
				return unconfirmed_rival_id != 0;
			}
		}

		public class ResponseGcSupplyList : ResponseUserFeature
		{
			public List<GcSupplyItem> supply_items;

			/// <summary>
			/// False for a null list as well as an empty one, so callers need no separate null
			/// check.
			/// </summary>
			public bool HasSupplyItem()
			{
				return supply_items != null && supply_items.Count > 0;
			}
		}

		/// <summary>
		/// Derives from the supply list reply, so a supply reply also has supply_items,
		/// HasSupplyItem and user_feature fields.
		/// </summary>
		public class ResponseGcSupply : ResponseGcSupplyList
		{
			/// <summary>How many items the supply used.</summary>
			public int supplied_count;
		}

		public class ResponseGcFloorInfo : CommonResponse
		{
			public List<Reward> rewards;
			public List<GcFloorLog> logs;
		}

		public class ResponseGcContributions : CommonResponse
		{
			public int rival_id;
			public List<UserFeatureContribution> list;

			public RivalInfoPopupData ToPopupData(int featureId)
			{
				// rival and rivalDefeatedHealth stay at null and 0, since this reply has neither.
				return new RivalInfoPopupData { featureId = featureId, rivalId = rival_id, contributions = list };
			}
		}

		public class ResponseGvgRescueList : CommonResponse
		{
			public List<UserFeatureRescue> list;
			/// <summary>Rivals the player has already helped against.</summary>
			public List<int> rival_ids;
		}

		public class ResponseGvgRescueSelect : CommonResponse
		{
			public UserFeatureRival rival;
		}

		public class ResponseGvgRescueContributions : CommonResponse
		{
			public List<UserFeatureContribution> list;
			public int rival_defeated_health;

			public RivalInfoPopupData ToPopupData(UserFeatureRival rival, int featureId)
			{
				// The reply has no rival or feature id, so both come from the caller; a null rival
				// gives rivalId 0 rather than a null dereference.
				return new RivalInfoPopupData {
					featureId = featureId,
					rival = rival,
					rivalId = rival != null ? rival.rival_id : 0,
					rivalDefeatedHealth = rival_defeated_health,
					contributions = list,
				};
			}
		}

		public class ResponseGvgDone : CommonResponse
		{
			public UserFeature user_feature;
			public ResponseReceivable all_rewards;
			public ResponseReceivable own_rewards;
			public ResponseReceivable rank1_rewards;
			public ResponseReceivable rank2_rewards;

			public bool HasRewards()
			{
				// Any single group is enough for true; each group can still be null on its own, so
				// check each before showing it.
				return all_rewards != null || own_rewards != null || rank1_rewards != null || rank2_rewards != null;
			}
		}

		public class ResponseNews : CommonResponse
		{
			public List<FeatureNews> list;
		}

		public CommonResponse Common { get; protected set; }
		public ResponseGvgPortal GvgPortal { get; protected set; }
		public ResponseUserFeature GvgLoad { get; protected set; }
		public ResponseGcLoad GcLoad { get; protected set; }
		public ResponseGcSupplyList GcSupplyList { get; protected set; }
		public ResponseGcSupply GcSupply { get; protected set; }
		public ResponseGcFloorInfo GcFloorInfo { get; protected set; }
		public ResponseGcContributions GcContributions { get; protected set; }
		public ResponseGvgRescueList GvgRescueList { get; protected set; }
		public ResponseGvgRescueSelect GvgRescueSelect { get; protected set; }
		public ResponseGvgRescueContributions GvGRescueContributions { get; protected set; }
		public ResponseGvgDone GvgDone { get; protected set; }
		public ResponseNews News { get; protected set; }

		/// <summary>
		/// Every request sends feature_id; the two-argument overload adds rival_id to the same
		/// dictionary, so Params(5, 12) gives feature_id "5" and rival_id "12".
		/// </summary>
		private static Dictionary<string, string> Params(int featureId)
		{
			var requestParams = new Dictionary<string, string>();
			requestParams.Add("feature_id", featureId.ToString());
			return requestParams;
		}

		private static Dictionary<string, string> Params(int featureId, int rivalId)
		{
			var requestParams = Params(featureId);
			requestParams.Add("rival_id", rivalId.ToString());
			return requestParams;
		}

		/// <summary>
		/// Passes the client's result straight to onResult with no null or error check, so the
		/// stored property is overwritten by whatever GetResult returns and callers must check it
		/// themselves.
		/// </summary>
		private IEnumerator Request<T>(string path, Dictionary<string, string> requestParams, System.Action<T> onResult) where T : class
		{
			var client = new HttpClient<T>(path);
			yield return client.Execute(requestParams, false);
			onResult(client.GetResult());
		}

		public IEnumerator RequestGvgPortal(int featureId)
		{
			yield return Request<ResponseGvgPortal>("feature/gvgPortal", Params(featureId), r => GvgPortal = r);
		}

		public IEnumerator RequestGvgLoad(int featureId)
		{
			yield return Request<ResponseUserFeature>("feature/gvgLoad", Params(featureId), r => GvgLoad = r);
		}

		public IEnumerator RequestGcLoad(int featureId)
		{
			yield return Request<ResponseGcLoad>("feature/gcLoad", Params(featureId), r => GcLoad = r);
		}

		/// <summary>
		/// Only feature_id of the given UserFeature is sent.
		/// </summary>
		public IEnumerator RequestGcSupplyList(UserFeature userFeature)
		{
			yield return Request<ResponseGcSupplyList>("feature/gcSupplyList", Params(userFeature.feature_id), r => GcSupplyList = r);
		}

		/// <summary>
		/// no and num go out as strings beside feature_id; the reply lands in GcSupply while
		/// GcSupplyList keeps its earlier value.
		/// </summary>
		public IEnumerator RequestGcSupply(UserFeature userFeature, int no, int num)
		{
			var requestParams = Params(userFeature.feature_id);
			requestParams.Add("no", no.ToString());
			requestParams.Add("num", num.ToString());
			yield return Request<ResponseGcSupply>("feature/gcSupply", requestParams, r => GcSupply = r);
		}

		public IEnumerator RequestGcFloorInfo(UserFeature userFeature)
		{
			yield return Request<ResponseGcFloorInfo>("feature/gcFloorInfo", Params(userFeature.feature_id), r => GcFloorInfo = r);
		}

		public IEnumerator RequestGcContributions(int featureId, int rivalId)
		{
			yield return Request<ResponseGcContributions>("feature/gcContributions", Params(featureId, rivalId), r => GcContributions = r);
		}

		/// <summary>
		/// The reply has only the common fields, so it is kept in Common, which no other request
		/// here writes.
		/// </summary>
		public IEnumerator RequestGvgRescueRequest(int featureId)
		{
			yield return Request<CommonResponse>("feature/gvgRescueRequest", Params(featureId), r => Common = r);
		}

		public IEnumerator RequestGvgRescuelist(int featureId)
		{
			yield return Request<ResponseGvgRescueList>("feature/gvgRescueList", Params(featureId), r => GvgRescueList = r);
		}

		public IEnumerator RequestGvgRescueStart(int featureId, int rivalId)
		{
			yield return Request<ResponseGvgRescueSelect>("feature/gvgRescueStart", Params(featureId, rivalId), r => GvgRescueSelect = r);
		}

		/// <summary>
		/// Start and cancel both write GvgRescueSelect, so it holds the reply of whichever of the
		/// two ran last.
		/// </summary>
		public IEnumerator RequestGvgRescueCancel(int featureId)
		{
			yield return Request<ResponseGvgRescueSelect>("feature/gvgRescueCancel", Params(featureId), r => GvgRescueSelect = r);
		}

		/// <summary>
		/// The reply is stored in GvGRescueContributions; its ToPopupData takes the rival as an
		/// argument, as this reply carries none.
		/// </summary>
		public IEnumerator RequestGvgRescueContributions(int featureId, int rivalId)
		{
			yield return Request<ResponseGvgRescueContributions>("feature/gvgRescueContributions", Params(featureId, rivalId), r => GvGRescueContributions = r);
		}

		/// <summary>
		/// Sends both ids; GvgDone.HasRewards then tells whether any of the four reward groups came
		/// back.
		/// </summary>
		public IEnumerator RequestGvgDone(int featureId, int rivalId)
		{
			yield return Request<ResponseGvgDone>("feature/gvgDone", Params(featureId, rivalId), r => GvgDone = r);
		}

		public IEnumerator RequestNews(int featureId)
		{
			yield return Request<ResponseNews>("feature/news", Params(featureId), r => News = r);
		}
	}
}
