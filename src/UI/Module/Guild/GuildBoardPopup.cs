/*
 * Runs a guild message board popup that fetches messages page by page, keeps every fetched message
 * in an unfiltered cache and shows the cache filtered by the selected tab. Each opening resets the
 * cache and lastId in UpdateView, and the first request starts only after the show animation ends.
 * Each batch from a list, next or post response is reversed, appended to the cache and to the
 * scroll list, and lastId advances to the cache's last id so the next request continues from
 * there. Posting validates the text before sending. Deletion goes through a separate popup whose
 * success callback removes the message from both the cache and the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using App.Service;
using UI.Module.Common;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Guild
{
    public class GuildBoardPopup : PopupBase
    {
        /// <summary>
        /// Tab mode.
        /// </summary>
        private enum TabMode
        {
            /// <summary>
            /// Values match the tab button numbers cast in OnChangeSelect; any value other than
            /// ModeAll or ModeUser, None included, shows only activity messages.
            /// </summary>
            None = 0,
            ModeAll = 1,
            ModeUser = 2,
            ModeActivity = 3,
        }

        /// <summary>
        /// Max message length.
        /// </summary>
        private const int MaxMessageLen = 48;

        /// <summary>
        /// Tab button controller
        /// </summary>
        [SerializeField]
        private TabButtonController tabButtonController;

        /// <summary>
        /// Scroll list controller
        /// </summary>
        [SerializeField]
        private ScrollListController scrollListController;

        /// <summary>
        /// Scroll rect
        /// </summary>
        [SerializeField]
        private ScrollRect scrollRect;

        /// <summary>
        /// Input field
        /// </summary>
        [SerializeField]
        private InputField inputField;

        /// <summary>
        /// Submit button
        /// </summary>
        [SerializeField]
        private Button submitButton;

        /// <summary>
        /// Guild board delete popup
        /// </summary>
        private GuildBoardDeletePopup deletePopup = null;

        /// <summary>
        /// Error popup.
        /// </summary>
        private ConfirmPopup errorPopup = null;

        /// <summary>
        /// Guild service
        /// </summary>
        private GuildService service = new GuildService();

        /// <summary>
        /// Guild board list
        /// </summary>
        private List<GuildBoard> guildBoardList = new List<GuildBoard>();

        /// <summary>
        /// Last id
        /// </summary>
        private int lastId = 0;

        /// <summary>
        /// Is deletable
        /// </summary>
        private bool isDeletable = false;

        /// <summary>
        /// Select tab mode
        /// </summary>
        private TabMode selectTabMode = TabMode.ModeAll;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Initialize()
        {
            // The guard keeps listeners from being added twice when Initialize is called again.
            if (IsInitialize) return;
            base.Initialize();

            // The first list request starts from this callback, after the show finishes.
            this.ShowFinishCallBack = OnShowFinishCallback;

            this.scrollListController.Initialize();
            this.scrollListController.onSelectNode = OnSelectDeleteNode;
            this.scrollListController.onStartPullToRefresh = OnStartPullToRefresh;

            this.tabButtonController.Initialize();
            this.tabButtonController.OnChangeSelect = OnChangeSelect;

            // Limits typing to 48 characters; OnPostMessage checks the length again before
            // sending.
            this.inputField.characterLimit = MaxMessageLen;
            this.submitButton.onClick.AddListener(OnPostMessage);
        }

        /// <summary>
        /// Update view.
        /// </summary>
        /// <param name="datas">Datas.</param>
        public override void UpdateView(System.Collections.Hashtable datas)
        {
            // Clearing the cache and setting lastId to 0 makes the next RequestList fetch the
            // first page again, not continue an old session.
            UserData.HasNewGuildBoardMessage = false;
            this.guildBoardList.Clear();
            this.lastId = 0;

            this.scrollListController.RemoveAll();
            base.UpdateView(datas);
        }

        /// <summary>
        /// Release this instance.
        /// </summary>
        public void Release()
        {
            // Destroys the popups this class created lazily and clears the fields so they are
            // created again if needed.
            if (this.errorPopup != null)
            {
                Destroy(this.errorPopup.gameObject);
                this.errorPopup = null;
            }

            if (this.deletePopup != null)
            {
                Destroy(this.deletePopup.gameObject);
                this.deletePopup = null;
            }
        }

        /// <summary>
        /// Called when [change select].
        /// </summary>
        /// <param name="lastTab">Last tab.</param>
        /// <param name="currentTab">Current tab.</param>
        public void OnChangeSelect(int lastTab, int currentTab)
        {
            this.selectTabMode = (TabMode)currentTab;

            // The list is rebuilt from the full cache, so switching tabs needs no request.
            this.scrollListController.UpdateList(this.ConvertListToTabMode(this.guildBoardList));
            // Zero is the bottom end of a vertical ScrollRect.
            this.scrollRect.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// On input value
        /// </summary>
        public void OnInputValue(string inputString)
        {
            // An invalid value clears the whole field, not just the offending characters.
            if (!StringUtil.CheckStringValidity(inputString))
            {
                this.inputField.text = string.Empty;
            }
        }

        /// <summary>
        /// On show finish callback.
        /// </summary>
        private void OnShowFinishCallback()
        {
            StartCoroutine(this.RequestList());
        }

        /// <summary>
        /// Request list
        /// </summary>
        private IEnumerator RequestList()
        {
            // A lastId of 0 means nothing is loaded yet, so the first page is requested; otherwise
            // the request continues after lastId.
            if (this.lastId == 0)
            {
                yield return this.service.RequestGuildMbList();
            }
            else
            {
                yield return this.service.RequestGuildMbNext(this.lastId);
            }

            var result = this.service.GuildMbList;

            if (result == null || result.IsError)
            {
                Debug.LogError("failed to guild/mb list or next api.");
                yield break;
            }

            // The delete permission is refreshed from every successful response.
            this.isDeletable = result.is_deletable;
            this.AddNewMbList(result.list);

            // Ends the pull-to-refresh state once new data is added.
            if (this.scrollListController.isPullToRefresh)
            {
                this.scrollListController.isPullToRefresh = false;
            }
        }

        /// <summary>
        /// Request post
        /// </summary>
        /// <param name="message"></param>
        private IEnumerator RequestPost(string message)
        {
            // The current lastId is sent with the message, and the response is handled like a list
            // page.
            yield return this.service.RequestGuildMbPost(message, this.lastId);

            var result = this.service.GuildMbList;

            if (result == null || result.IsError)
            {
                // An error is logged only when there is no response or the error is not flagged by
                // IsErrorReturn.
                if (result == null || !result.IsErrorReturn)
                {
                    Debug.LogError("failed to guild/mb list or next api.");
                }
                yield break;
            }

            this.isDeletable = result.is_deletable;
            // The input is cleared only on success, so failed text stays for another try.
            this.inputField.text = string.Empty;
            this.AddNewMbList(result.list);
        }

        /// <summary>
        /// Add new mb list
        /// </summary>
        /// <param name="addList"></param>
        private void AddNewMbList(List<GuildBoard> addList)
        {
            // An empty or null batch changes nothing, lastId included.
            if (addList == null || addList.Count == 0)
            {
                return;
            }

            // A copy is reversed so the caller's list stays as it was; a batch with ids 5, 4, 3 is
            // appended as 3, 4, 5.
            var reverseList = new List<GuildBoard>(addList);
            reverseList.Reverse();
            this.guildBoardList.AddRange(reverseList);

            reverseList = ConvertListToTabMode(reverseList);
            var list = this.scrollListController.GetList<GuildBoard>();

            // An empty list is filled with UpdateList; otherwise the filtered batch is appended
            // with AddList.
            if (list == null || list.Count == 0)
            {
                this.scrollListController.UpdateList(reverseList);
            }
            else
            {
                this.scrollListController.AddList<GuildBoard>(reverseList, true);
            }

            // lastId comes from the unfiltered cache, so it advances even if the active tab
            // filters out every new message.
            GuildBoard lastData = this.guildBoardList.LastOrDefault();
            // lastId comes from the cache's last element, which is also the last element of the
            // reversed batch.
            if (lastData != null)
            {
                this.lastId = lastData.id;
            }
            // Scrolls to the bottom after each added batch.
            this.scrollRect.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Convert list to tab mode
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<GuildBoard> ConvertListToTabMode(List<GuildBoard> list)
        {
            switch (this.selectTabMode)
            {
                case TabMode.ModeAll:
                {
                    // ModeAll returns a copy, so later changes to the returned list do not touch
                    // the cache.
                    return new List<GuildBoard>(list);
                }
                case TabMode.ModeUser:
                {
                    // ModeUser keeps every message that is not an activity.
                    return list.Where(obj => !obj.IsActivity()).ToList();
                }
                default:
                {
                    return list.Where(obj => obj.IsActivity()).ToList();
                }
            }
        }

        /// <summary>
        /// Show delete popup
        /// </summary>
        /// <param name="guildBoard"></param>
        private void ShowDeletePopup(GuildBoard guildBoard)
        {
            if (this.deletePopup == null)
            {
                this.deletePopup = ModuleFactory.CreateModule<GuildBoardDeletePopup>();
                this.deletePopup.onDeleteSuccess = OnDeleteSuccess;
                // After a failed delete, later delete popups from this board receive IsDeletable
                // as false until a new response resets it.
                this.deletePopup.onDeleteFailure = () =>
                {
                    this.isDeletable = false;
                };
            }

            var data = new Hashtable();
            data[GuildBoardDeletePopup.Keys.GuildBoard] = guildBoard;
            // The popup receives the message and the permission from the latest response.
            data[GuildBoardDeletePopup.Keys.IsDeletable] = this.isDeletable;

            var sceneManager = Singleton<SceneManager>.Instance;
            sceneManager.AddPopup(this.deletePopup, data);
        }

        /// <summary>
        /// On delete success
        /// </summary>
        /// <param name="guildBoard"></param>
        private void OnDeleteSuccess(GuildBoard guildBoard)
        {
            if (guildBoard == null)
            {
                Debug.LogError("guild board is null.");
                return;
            }

            // The message is removed from the cache first, so a later tab switch does not bring it
            // back, then from the list.
            this.guildBoardList.Remove(guildBoard);
            this.scrollListController.Remove(guildBoard);
            this.scrollListController.Refresh();
        }

        /// <summary>
        /// Show error popup.
        /// </summary>
        /// <param name="textKey">Text key.</param>
        private void ShowErrorPopup(string textKey)
        {
            if (this.errorPopup == null)
            {
                this.errorPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            var data = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            data[ConfirmPopup.keys.Note] = Singleton<LocaleTextManager>.Instance.GetText(textKey);

            var sceneManager = Singleton<SceneManager>.Instance;
            // Closing this error popup does nothing more.
            sceneManager.AddPopup(this.errorPopup, Singleton<LocaleTextManager>.Instance.GetText("ERROR"), (popup) =>
            {
            }, data);
        }

        /// <summary>
        /// Called when [post messege].
        /// </summary>
        private void OnPostMessage()
        {
            var text = this.inputField.text;
            // Checks run in order: empty, then invalid characters, then length; a 49-character
            // message fails only the last.
            if (string.IsNullOrEmpty(text))
            {
                ShowErrorPopup("GUILD_BOARD_ERROR_MESSAGE_EMPTY");
                Debug.Log("messege is empty.");
                return;
            }
            if (!StringUtil.CheckStringValidity(text))
            {
                ShowErrorPopup("GUILD_BOARD_ERROR_MESSAGE_INVALID");
                Debug.LogFormat("invalid character {0}.", text);
                return;
            }
            if (text.Length > MaxMessageLen)
            {
                ShowErrorPopup("GUILD_BOARD_ERROR_MESSAGE_OVER");
                Debug.LogFormat("over messege lenght {0}.", text.Length);
                return;
            }

            // The post runs only after all three checks pass.
            StartCoroutine(this.RequestPost(text));
        }

        /// <summary>
        /// Called when [select delete node].
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        /// <param name="node"></param>
        private void OnSelectDeleteNode(int index, object data, ScrollListNode node)
        {
            // Any tapped node opens the delete popup; the popup receives the permission flag along
            // with the message.
            ShowDeletePopup(data as GuildBoard);
        }

        /// <summary>
        /// On start pull to refresh
        /// </summary>
        /// <param name="direction"></param>
        private void OnStartPullToRefresh(bool direction)
        {
            // A true direction requests the next page; any other direction only ends the refresh
            // state.
            if (direction)
            {
                StartCoroutine(this.RequestList());
            }
            else
            {
                this.scrollListController.isPullToRefresh = false;
            }
        }
    }
}
