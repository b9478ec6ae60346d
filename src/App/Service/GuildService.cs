/*
 * Wraps the guild HTTP endpoints as coroutines, in two groups: the guild message board and guild
 * membership and management. Each request builds a string form, runs a typed HttpClient, yields
 * while it executes and then overwrites one of several public response properties. These
 * properties are shared between calls: GuildMbList by list, next and post; GuildInfoResponse by
 * info, create, apply and scoutConfirm; GuildSearchResponse by recommandlist and both search
 * overloads; and GuildCommonResponse by every call that returns only a CommonResponse. A property
 * therefore holds only the result of the latest call that wrote it, so read it right after the
 * coroutine ends. The members and scout-list requests also hand their result to an optional
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
    /// <summary>
    /// ギルドAPIを実行
    /// </summary>
	public class GuildService : ServiceBase
	{
        #region GuildMb
        /// <summary>
        /// Written by the delete, leave, edit, confirm, reject, expel, permission, useRivalPopType
        /// and userScout calls alike.
        /// </summary>
        public CommonResponse GuildCommonResponse { get; private set; }
        public ResponseGuildMbList GuildMbList { get; private set; }

        /// <summary>
        /// ギルド掲示板情報を取得するAPIを呼び出し
        /// </summary>
        public IEnumerator RequestGuildMbList()
        {
            var client = new HttpClient<ResponseGuildMbList>("guild/mb/list");
            yield return client.Execute();
            GuildMbList = client.GetResult();
        }

        /// <summary>
        /// Pages through the board from last_id; the result replaces GuildMbList rather than being
        /// appended to it.
        /// </summary>
        public IEnumerator RequestGuildMbNext(int lastId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("last_id", lastId.ToString());

            var client = new HttpClient<ResponseGuildMbList>("guild/mb/next");
            yield return client.Execute(datas);
            GuildMbList = client.GetResult();
        }

        /// <summary>
        /// Posting also sends last_id, and the reply is a board list that overwrites GuildMbList.
        /// </summary>
        public IEnumerator RequestGuildMbPost(string message, int lastId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("message", message);
            datas.Add("last_id", lastId.ToString());

            var client = new HttpClient<ResponseGuildMbList>("guild/mb/post");
            yield return client.Execute(datas);
            GuildMbList = client.GetResult();
        }

        /// <summary>
        /// The delete result lands only in GuildCommonResponse; GuildMbList stays as it was until
        /// it is requested again.
        /// </summary>
        public IEnumerator RequestGuildMbDelete(int id)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("id", id.ToString());

            var client = new HttpClient<CommonResponse>("guild/mb/delete");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        /// <summary>
        /// レスポンス : ギルド掲示板情報取得
        /// </summary>
		public class ResponseGuildMbList : CommonResponse
		{
            public List<GuildBoard> list;           // 掲示板リスト
            public bool is_deletable;               // 削除可能か
		}
		#endregion

        #region Guild

        /// <summary>
        /// Holds the latest reply from info, create, apply or scoutConfirm.
        /// </summary>
        public ResponseGuildInfo GuildInfoResponse { get; private set; }

        public ResponseGuildSearch GuildSearchResponse { get; private set; }

        public IEnumerator RequestGuildInfo()
        {
            var client = new HttpClient<ResponseGuildInfo>("guild/info");
            yield return client.Execute();
            GuildInfoResponse = client.GetResult();
        }

        /// <summary>
        /// All five fields go into one form; a successful create returns the new guild's info into
        /// GuildInfoResponse.
        /// </summary>
        public IEnumerator RequestGuildCreate(string name, int styleId, int level, string comment, int seriesId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("name", name);
            datas.Add("style_id", styleId.ToString());
            datas.Add("level", level.ToString());
            datas.Add("series_id", seriesId.ToString());
            datas.Add("comment", comment);
            var client = new HttpClient<ResponseGuildInfo>("guild/create");
            yield return client.Execute(datas);
            GuildInfoResponse = client.GetResult();
        }

        /// <summary>
        /// Sends no parameters; the result shares GuildSearchResponse with the search calls.
        /// </summary>
        public IEnumerator RequestGuildRecommandlist()
        {
            var client = new HttpClient<ResponseGuildSearch>("guild/recommandlist");
            yield return client.Execute();
            GuildSearchResponse = client.GetResult();            
        }

        /// <summary>
        /// Builds the three-field form and yields the dictionary overload's enumerator, so when run
        /// as a nested coroutine GuildSearchResponse is set by the time this returns.
        /// </summary>
        public IEnumerator RequestGuildSearch(string name, int styleId, int seriesId)
        {
            var data = new Dictionary<string, string>();
            data.Add("name", name);
            data.Add("style_id", styleId.ToString());
            data.Add("series_id", seriesId.ToString());
            yield return RequestGuildSearch(data);
        }

        /// <summary>
        /// Takes the form as given, so callers can send any set of search fields.
        /// </summary>
        public IEnumerator RequestGuildSearch(Dictionary<string, string> datas)
        {
            var client = new HttpClient<ResponseGuildSearch>("guild/search");
            yield return client.Execute(datas);
            GuildSearchResponse = client.GetResult();            
        }

        /// <summary>
        /// An apply answers with guild info, which overwrites GuildInfoResponse.
        /// </summary>
        public IEnumerator RequestGuildApply(int guildId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("guild_id", guildId.ToString());

            var client = new HttpClient<ResponseGuildInfo>("guild/apply");
            yield return client.Execute(datas);
            GuildInfoResponse = client.GetResult();
        }

        /// <summary>
        /// Accepting a scout also answers with guild info in GuildInfoResponse.
        /// </summary>
        public IEnumerator RequestGuildScoutConfirm(int guildId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("guild_id", guildId.ToString());

            var client = new HttpClient<ResponseGuildInfo>("guild/scoutConfirm");
            yield return client.Execute(datas);
            GuildInfoResponse = client.GetResult();
        }

        public IEnumerator RequestGuildLeave()
        {
            // No parameters; the call acts on the current user's guild.
            var client = new HttpClient<CommonResponse>("guild/leave");
            yield return client.Execute();
            GuildCommonResponse = client.GetResult();            
        }

        /// <summary>
        /// Filled only by RequestGuildMembers.
        /// </summary>
        public ResponseGuildMembers GuildMembersResponse { get; private set; }

        /// <summary>
        /// status is sent unchanged; onFinish may be null and otherwise runs after the property is
        /// set, receiving the same object.
        /// </summary>
        public IEnumerator RequestGuildMembers(int guildId, int page, string status, Action<ResponseGuildMembers> onFinish)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("guild_id", guildId.ToString());
            datas.Add("page", page.ToString());
            datas.Add("status", status);

            var client = new HttpClient<ResponseGuildMembers>("guild/members");
            yield return client.Execute(datas);
            GuildMembersResponse = client.GetResult();

            if (onFinish != null)
            {
                onFinish(GuildMembersResponse);
            }
        }

        /// <summary>
        /// Takes the same fields as create minus the name; the result is only a CommonResponse.
        /// </summary>
        public IEnumerator RequestGuildEdit(int styleId, int level, string comment, int seriesId)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("style_id", styleId.ToString());
            datas.Add("level", level.ToString());
            datas.Add("series_id", seriesId.ToString());
            datas.Add("comment", comment);

            var client = new HttpClient<CommonResponse>("guild/edit");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();            
        }

        /// <summary>
        /// confirm, reject and expel all post one uid and overwrite GuildCommonResponse.
        /// </summary>
        public IEnumerator RequestGuildConfirm(int uid)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());

            var client = new HttpClient<CommonResponse>("guild/confirm");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        public IEnumerator RequestGuildReject(int uid)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());

            var client = new HttpClient<CommonResponse>("guild/reject");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        public IEnumerator RequestGuildExpel(int uid)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());

            var client = new HttpClient<CommonResponse>("guild/expel");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        /// <summary>
        /// type is passed through as a raw string with no checking.
        /// </summary>
        public IEnumerator RequestGuildPermission(int uid, string type)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());
            datas.Add("type", type);

            var client = new HttpClient<CommonResponse>("guild/permission");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        public IEnumerator RequestGuildUseRivalPopType(string type)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("type", type);

            var client = new HttpClient<CommonResponse>("guild/useRivalPopType");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        /// <summary>
        /// Filled only by RequestGuildGetScouts; sending a scout with RequestGuildUserScout does
        /// not touch it.
        /// </summary>
        public ResponseGuildUserScouts GuildUserScoutsResponse { get; private set; }

        /// <summary>
        /// Sends a scout to one user; the outcome goes to GuildCommonResponse.
        /// </summary>
        public IEnumerator RequestGuildUserScout(int uid)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("uid", uid.ToString());

            var client = new HttpClient<CommonResponse>("guild/userScout");
            yield return client.Execute(datas);
            GuildCommonResponse = client.GetResult();
        }

        /// <summary>
        /// Pages the scout list; the optional callback receives the stored response.
        /// </summary>
        public IEnumerator RequestGuildGetScouts(int page, Action<ResponseGuildUserScouts> onFinish)
        {
            var datas = new Dictionary<string, string>();
            datas.Add("page", page.ToString());
            var client = new HttpClient<ResponseGuildUserScouts>("guild/getScouts");
            yield return client.Execute(datas);
            GuildUserScoutsResponse = client.GetResult();
            if (onFinish != null) onFinish.Invoke(GuildUserScoutsResponse);
        }

        public class ResponseGuildInfo : CommonResponse
        {
            public GuildMemberInfo guild_member;
            public GuildInfo guild;
            public bool change_master;
            /// <summary>
            /// Guild abilities come back alongside the guild and member data.
            /// </summary>
            public List<GuildAbility> guild_abilities;
        }

        public class ResponseGuildSearch : CommonResponse
        {
            public List<GuildInfo> guild_list;
        }

        public class ResponseGuildMembers : CommonResponse
        {
            public List<GuildMemberInfo> list;
            /// <summary>
            /// total and last_page support paging with the page parameter of RequestGuildMembers.
            /// </summary>
            public int total;
            public int last_page;
        }

        public class ResponseGuildUserScouts : CommonResponse
        {
            public List<GuildInfo> list;
            /// <summary>
            /// Same paging fields as the members response, for RequestGuildGetScouts.
            /// </summary>
            public int total;
            public int last_page;
        }

        #endregion

    }
}
