/*
 * Popup summarising the support a player received: friend points, support and thank counts, and
 * one FriendHelpReportListNode row per supporting user. UpdateView takes an App.Model.FriendReport
 * stored under the FriendReport key and closes the popup if it is absent. It then rebuilds the
 * rows, and when there are no supporters it opens a notice that closes this popup as well.
 * remainThankUserList tracks rows not yet thanked: rows remove themselves through onFinishThank,
 * and the thank-all routine empties it. The thank-all button is enabled only while that set is
 * non-empty. Child popups are created on first use, reused, and destroyed in OnFinishHide, and
 * leader riders fetched per uid are cached until then.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using App.Service;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UI.Module.UserRiderPopup;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace UI.Module.Friend
{
	public class FriendHelpReportPopup : Common.Popup.PopupBase
	{
		private FriendService friendService = new FriendService();
		
		public const string FriendReport = "FriendReport";

        // 获得 ポップアップタブ
        [SerializeField]
        private Text friendPointLabel = null;

        [SerializeField]
        private Text friendSupportLabel = null;

        [SerializeField]
        private Text othersSupportLabel = null;
        
        [SerializeField]
        private Text fromThankLabel = null;
        
        [SerializeField]
        private Text toThankLabel = null;
        
        // リスト
        [SerializeField]
        private Text friendCountLabel = null;

        [SerializeField]
        private GameObject listContainer = null;

        [SerializeField]
        private FriendHelpReportListNode listNodePrefab = null;
        
        [SerializeField]
        private Button thanksAllButton = null;

        [SerializeField] 
        private Text thanksAllButtonText = null;
        
        private FriendLimitPopup friendLimitPopup;
        private FriendRiderPopup friendRiderPopup;
        private ConfirmPopup noSupportPopup;

        /// <summary>
        /// Caches each user's leader rider by uid so repeat taps on the same icon reuse it instead
        /// of requesting it again; cleared in OnFinishHide.
        /// </summary>
        private readonly Dictionary<long, UserRider> userLeaderRiders = new Dictionary<long, UserRider>();
        /// <summary>
        /// Set while a rider lookup is pending so further icon taps are ignored; reset when the
        /// rider popup opens and in OnFinishHide.
        /// </summary>
        private bool nowProcessFriendRiderPopup;

        private Dictionary<int, FriendHelpReportListNode> remainThankUserList;

        /// <summary>
        /// Held during a thank-all request; rows read it to ignore single thank clicks meanwhile.
        /// </summary>
        public bool isInputDisabled;

        public override void Initialize()
        {
            if (IsInitialize)
            {
                return;
            }
            base.Initialize();
            thanksAllButton.onClick.AddListener(OnThanksAll);
            // Created once here because every UpdateView clears and refills it.
            remainThankUserList = new Dictionary<int, FriendHelpReportListNode>();
        }

        public override void UpdateView(Hashtable hashData)
        {
            // The as cast gives null both for a missing key and for a value of another type, and
            // either case closes the popup.
            var friendReport = hashData[FriendReport] as App.Model.FriendReport;
            if (friendReport == null)
            {
                Debug.LogError("Friend Report data is invalid");
                OnClickClose();
                return;
            }

            friendPointLabel.text = string.Format(Singleton<LocaleTextManager>.Instance.GetText("FRIEND_POINT_COUNT"), friendReport.GetFriendPoint);

            var supportFormat = Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SUPPORT_TIMES_COUNT");
            friendSupportLabel.text = string.Format(supportFormat, friendReport.support_friend);
            othersSupportLabel.text = string.Format(supportFormat, friendReport.support_other);
            fromThankLabel.text = string.Format(supportFormat, friendReport.thanks_to);
            toThankLabel.text = string.Format(supportFormat, friendReport.thanks_from);
            
            var supportUsers = new List<App.Model.Friend>(friendReport.support_users);

            friendCountLabel.text = supportUsers.Count.ToString() + Singleton<LocaleTextManager>.Instance.GetText("FRIEND_FOLLOW_UNIT");
            // Old rows are destroyed before new ones are added; Unity's Destroy takes effect at
            // the end of the frame, so the loop walks the old children safely.
            foreach (Transform child in listContainer.transform)
            {
                Destroy(child.gameObject);
            }

            remainThankUserList.Clear();
            if (supportUsers.Count > 0)
            {
	            // Each row gets a numbered name, its user data, a back-reference to this popup and
	            // the thank callback, and is then registered as awaiting thanks.
	            for (int i = 0; i < supportUsers.Count; i++)
	            {
		            var item = Instantiate(listNodePrefab);
		            addObject(item.gameObject, "FriendHelperReportListNode" + i, listContainer.transform);
		            item.UpdateView(supportUsers[i]);
		            item.friendHelperReportPopup = this;
		            item.onFinishThank = OnRemoveRemainUser;
		            // A uid listed twice in support_users keeps the later node; entries from an
		            // earlier UpdateView are cleared above.
		            remainThankUserList[supportUsers[i].uid] = item;
	            }
            }
            else
            {
	            // The notice's close callback also closes this popup, so an empty report is not
	            // left open.
	            ShowNoSupportPopup();
            }
            
            // Enables thank-all only when at least one row was registered above.
            UpdateThanksAllButtonUI();
        }

        /// <summary>
        /// Destroys the child popups created on demand so a later show creates new ones, clears the
        /// rider cache and releases the rider lookup lock before the base hide logic runs.
        /// </summary>
        protected override void OnFinishHide()
        {
	        if (null != userLeaderRiders)
	        {
		        userLeaderRiders.Clear();
	        }

	        if (null != friendLimitPopup)
	        {
		        Destroy(friendLimitPopup.gameObject);
	        }

	        if (null != friendRiderPopup)
	        {
		        Destroy(friendRiderPopup.gameObject);
	        }

	        if (null != noSupportPopup)
	        {
		        Destroy(noSupportPopup.gameObject);
	        }

	        nowProcessFriendRiderPopup = false;
	        
	        base.OnFinishHide();
        }

        /// <summary>
        /// Entry point for a row's icon click; starts the cached-or-requested rider lookup unless
        /// one is already pending.
        /// </summary>
        public void ShowFriendRiderPopup(App.Model.Friend friendModel)
        {
	        if (nowProcessFriendRiderPopup)
	        {
		        return;
	        }

	        nowProcessFriendRiderPopup = true;

	        StartCoroutine(GetUserLeaderRider(friendModel.uid));
        }

		public void ShowFriendLimitPopup()
		{
			if (null == friendLimitPopup)
			{
				friendLimitPopup = ModuleFactory.CreateModule<FriendLimitPopup>();
			}
            Singleton<SceneManager>.Instance.AddPopup(friendLimitPopup, string.Empty, null, null);
        }

        private IEnumerator GetUserLeaderRider(int userUid)
        {
	        UserRider userLeaderRider;
	        // A cache hit shows at once; on a miss the rider is requested and cached only if the
	        // service returned one, otherwise nothing is shown.
	        if (userLeaderRiders.ContainsKey(userUid))
	        {
		        userLeaderRiders.TryGetValue(userUid, out userLeaderRider);
	        }
	        else
	        {
		        yield return StartCoroutine(friendService.RequestUnitStatus(userUid));
		        userLeaderRider = friendService.UserLeaderRider;
		        if (null == userLeaderRider)
		        {
			        yield break;
		        }

		        userLeaderRiders.Add(userUid, userLeaderRider);
	        }

	        ShowFriendRiderPopup(userLeaderRider);
        }

        /// <summary>
        /// Releases the lookup lock, then passes the rider and its unit to the shared rider popup,
        /// titled with the unit's name.
        /// </summary>
        private void ShowFriendRiderPopup(UserRider userLeaderRider)
        {
	        nowProcessFriendRiderPopup = false;
	        if (null == friendRiderPopup)
	        {
                friendRiderPopup = ModuleFactory.CreateModule<FriendRiderPopup>();
	        }

	        var hashData = new Hashtable();
	        hashData.Add(UserRiderPopup.UserRiderPopup.Keys.Unit, userLeaderRider.unit);
	        hashData.Add(UserRiderPopup.UserRiderPopup.Keys.Rider, userLeaderRider);
	        Singleton<SceneManager>.Instance.AddPopup(friendRiderPopup, userLeaderRider.unit.name, null, hashData);
        }

        public void ShowNoSupportPopup()
        {
	        if (null == noSupportPopup)
	        {
		        noSupportPopup = ModuleFactory.CreateModule<ConfirmPopup>();
	        }

	        // Starts from the SimpleMessage preset and adds the empty-support note.
	        var hashtable = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            hashtable.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SUPPORT_EMPTY"));
            Singleton<SceneManager>.Instance.AddPopup(noSupportPopup, Singleton<LocaleTextManager>.Instance.GetText("FRIEND_SUPPORT_POPUP_TITLE"), delegate (PopupBase p) { OnClickClose(); },
			    hashtable);
        }

        private void OnThanksAll()
        {
	        // Clicks while the popup is hidden are ignored, as are repeats while a thank-all
	        // request is running.
	        if (State == PopupState.Hide)
	        {
		        return;
	        }
	        
	        if (isInputDisabled)
	        {
		        return;
	        }
	        isInputDisabled = true;
	        
	        StartCoroutine(ThanksAllRoutine());
        }

        private IEnumerator ThanksAllRoutine()
        {
	        yield return StartCoroutine(friendService.RequestThanksAll());

	        // Once the request ends, the lock is released, every remaining row's thank button is
	        // disabled and the set is emptied, which also disables thank-all.
	        isInputDisabled = false;
	        foreach (var remainUser in remainThankUserList.Values)
	        {
		        remainUser.UpdateThankButtonUI(false);
	        }
	        remainThankUserList.Clear();
	        UpdateThanksAllButtonUI();
        }

        /// <summary>
        /// Called by a row after its own thank succeeds; removing the last uid disables thank-all.
        /// </summary>
        private void OnRemoveRemainUser(int uid)
        {
	        remainThankUserList.Remove(uid);
	        UpdateThanksAllButtonUI();
        }

        private void UpdateThanksAllButtonUI()
        {
	        thanksAllButton.interactable = remainThankUserList.Count > 0;
	        thanksAllButtonText.color = thanksAllButton.interactable ? Color.white : Colors.Disable;
        }
    }
}
