/*
 * Shows a paged guild member list whose server query depends on the list type: Normal, Authority
 * and ExpulsionReject fetch members with status "join", JoinConfirm fetches "apply", and None
 * fetches nothing. InitPagination clears the list and builds a pagination closure that owns its
 * own page counters. It runs that closure once for the first page, and each pull-to-refresh in the
 * loading direction runs it again for the next page. Each successful response appends rows and
 * updates the member total and the empty-list text. The button callbacks set on this controller
 * are copied, with the list type, onto every node as it is updated.
 */
namespace UI.Module.Friend
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Model;
    using App.Service;
    using UI.Parts;
    using UnityEngine;

    public class GuildMemberListController : ScrollListController
    {
        /// <summary>
        /// リストのタイプ.
        /// </summary>
        public enum ListType
        {
            None = 0,
            Normal = 1,
            Authority = 2,
            ExpulsionReject = 3,
            JoinConfirm = 4,
        }

        /// <summary>
        /// メンバーが存在しない時に表示するテキスト.
        /// </summary>
        [SerializeField]
        private GameObject textNoList;
        
        /// <summary>
        /// 次のリストを取得するA.
        /// </summary>
        private System.Action paginationAction;
        
        /// <summary>
        /// 加入/選挙します/申請、タップイベント
        /// </summary>
        public System.Action<GuildMemberInfo> onJoinButton;

        /// <summary>
        /// 拒否、タップイベント.
        /// </summary>
        public System.Action<GuildMemberInfo> onRejectButton;

        /// <summary>
        /// 追放拒否、タップイベント.
        /// </summary>
        public System.Action<GuildMemberInfo> onExpulsionRejectButton;

        /// <summary>
        /// 任命、タップイベント.
        /// </summary>
        public System.Action<GuildMemberInfo> onAppointmentButton;

        /// <summary>
        /// 解任、タップイベント.
        /// </summary>
        public System.Action<GuildMemberInfo> onDismissButton;

        /// <summary>
        /// リストのタイプ.
        /// </summary>
        private ListType listType;

        /// <summary>
        /// ギルドサービス.
        /// </summary>
        private GuildService guildService = new GuildService();

        /// <summary>
        /// メンバー数.
        /// </summary>
        public int totalMemberNum { get; protected set; }

        /// <summary>
        /// 初期化.
        /// </summary>
        public override void Initialize(IList list = null)
        {
            base.Initialize(list);
            // Pull-to-refresh is what requests the following pages, so it is hooked up here after
            // the base setup.
            this.onStartPullToRefresh = OnStartPullToRefresh;
        }
        
        /// <summary>
        /// ページネーションの初期化.
        /// </summary>
        /// <param name="guildId">取得対象のギルド.</param>
        /// <param name="type">リストのタイプ.</param>
        public void InitPagination(int guildId, ListType type)
        {
            // リセット
            totalMemberNum = 0;
            // Rows from the previous list are removed before the new query starts.
            this.RemoveAll();
            listType = type;

            string status = null;
            switch (listType)
            {
                case ListType.None:
                    break;
                case ListType.Normal:
                case ListType.Authority:
                case ListType.ExpulsionReject:
                    status = "join";
                    break;
                case ListType.JoinConfirm:
                    status = "apply";
                    break;
            }

            // ListType.None stops here with the list emptied and no request sent.
            if (status == null)
            {
                return;
            }

            // The closure is stored before it runs because responses compare against
            // paginationAction to tell whether they still belong to the current list.
            this.paginationAction = CreatePaginationAction(guildId, status);
            this.paginationAction.Invoke();
        }

        /// <summary>
        /// プルトゥリフレッシュによる更新.
        /// </summary>
        /// <param name="direction">上下.</param>
        private void OnStartPullToRefresh(bool direction)
        {
            // Only a pull in the true direction loads more; the other direction just ends the
            // refresh state.
            if (!direction)
            {
                isPullToRefresh = false;
                return;
            }

            if (this.paginationAction != null)
            {
                this.paginationAction.Invoke();
            }
        }

        /// <summary>
        /// ページネーションを作成する.
        /// </summary>
        /// <returns>ページネーションを行うFunc.</returns>
        private System.Action CreatePaginationAction(int guildId, string status)
        {
            // These counters live in the closure, so each InitPagination starts again at page 1;
            // lastPage -1 means no page has been received yet.
            int page = 1;
            int lastPage = -1;
            
            // ページネーションを行うAction.
            System.Action pagination = null;
            pagination = () =>
            {
                // E.g. with last_page 3, after three successful responses page is 4, so further
                // pulls end without a request.
                if (lastPage != -1 && page > lastPage)
                {
                    // 最後まで取得しているので終了
                    isPullToRefresh = false;
                    return;
                }

                StartCoroutine(this.guildService.RequestGuildMembers(guildId, page, status, response =>
                {
                    // A response for a list that has since been replaced is dropped.
                    if (this.paginationAction != pagination) return;
                    if (response != null && !response.IsError)
                    {
                        this.AddList(response.list, true);
                        // Page advances only on success, so after a failed request the next pull
                        // asks for the same page again.
                        page++;
                        lastPage = response.last_page;
                        // The empty-list text follows the server total, not the number of rows
                        // loaded so far.
                        this.textNoList.SetActive(response.total <= 0);
                        this.totalMemberNum = response.total;
                    }

                    // The refresh state ends whether the request succeeded or failed.
                    this.isPullToRefresh = false;
                }));
            };
            return pagination;
        }

        /// <summary>
        /// ノードの更新.
        /// </summary>
        /// <param name="index">インデックス.</param>
        /// <param name="obj">ノードのオブジェクト.</param>
        protected override void OnUpdateNode(int index, GameObject obj)
        {
            GuildMemberListNode memberNode = obj.GetComponent<GuildMemberListNode>();
            // Callbacks are copied on every update, so ones assigned after the list was filled
            // reach each node the next time it is updated.
            memberNode.listType = listType;
            memberNode.onJoinButton = onJoinButton;
            memberNode.onRejectButton = onRejectButton;
            memberNode.onExpulsionRejectButton = onExpulsionRejectButton;
            memberNode.onAppointmentButton = onAppointmentButton;
            memberNode.onDismissButton = onDismissButton;

            base.OnUpdateNode(index, obj);
        }

        public bool IsJoinMenberList()
        {
            var isJoinMenberList = false;

            // True exactly for the types that InitPagination queries with status "join".
            switch (listType)
            {
                case ListType.Normal:
                case ListType.Authority:
                case ListType.ExpulsionReject:
                    isJoinMenberList = true;
                    break;
            }

            return isJoinMenberList;
        }
    }
}
