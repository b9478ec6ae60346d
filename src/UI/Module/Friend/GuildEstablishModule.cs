/*
 * Collects a new guild's name, activity style, required level, comment and rider series, checks
 * them on the client, and asks the server to create the guild. The establish button needs Init to
 * have supplied a GuildCommon. isRequest blocks repeat taps until a check fails, the response
 * fails, or the confirmation popup closes. On success the user's joined guild is set, and a fresh
 * GuildCommon carrying the caller's update callback is reported once the popup closes. One
 * ConfirmPopup is shared by the error and confirmation messages, and Release destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using App.Service;
using UI.Module.Common;

namespace UI.Module.Friend
{
    public class GuildEstablishModule : ModuleBase
    {
        [SerializeField] private GuildInputCommon guildNameInput;
        [SerializeField] private GuildActivityStyleSelect guildActivityStyleSelect;
        [SerializeField] private GuildInputCommon guildRequestLevelInput;
        [SerializeField] private GuildInputCommon guildCommentInput;
        [SerializeField] private GuildRiderSeriesSelect guildRiderSeriesSelect;
        [SerializeField] private Button guildEstablishButton;

        private GuildService guildService = new GuildService();

        private GuildCommon guildCommon = null;

        private ConfirmPopup commonPopup = null;

        private bool isRequest = false;

        public override void Initialize()
        {
            base.Initialize();

            guildActivityStyleSelect.Initialize(false);
            guildRiderSeriesSelect.Initialize();

            guildActivityStyleSelect.SetDefaultActivityStyleIndex();
            guildRiderSeriesSelect.SetDefaultSetSeriesIcon();

            // These limits are set once here. Init does not reset them.
            guildNameInput.SetInputLimit(10);
            guildCommentInput.SetInputLimit(60);
        }

        public void Release()
        {
            guildRiderSeriesSelect.Release();

            if (commonPopup != null) {
                Destroy(commonPopup.gameObject);
                commonPopup = null;
            }
        }

        /// <summary>
        /// Resets the form for a fresh visit: editable empty name, default style and series, level
        /// 1 and empty comment. The guild passed in provides the updateAction that receives the
        /// created guild.
        /// </summary>
        public void Init(GuildCommon guild)
        {
            guildCommon = guild;

            guildNameInput.SetInputEnable(true);
            guildNameInput.SetText(string.Empty);

            guildActivityStyleSelect.SetDefaultActivityStyleIndex();

            guildRequestLevelInput.SetNum(1);
            guildCommentInput.SetText(string.Empty);

            guildRiderSeriesSelect.SetDefaultSetSeriesIcon();
        }

        public void OnClickEstablishButton()
        {
            // Without Init there is no callback to report a new guild to, so the tap is ignored.
            if (guildCommon == null) {
                return;
            }

            if (isRequest) {
                return;
            }
            isRequest = true;

            StartCoroutine(GuildEstablishRequest());
        }

        private IEnumerator GuildEstablishRequest()
        {
            // All selection values are read once at the start. Series validity is read here but
            // only checked after the name and comment.
            int guildActivityStyleId = guildActivityStyleSelect.GetActivityStyleId();
            int guildRequestLevel = guildRequestLevelInput.GetNum();
            int guildRiderSeriesId = guildRiderSeriesSelect.GetSeriesId();
            bool guildRiderSeriesValid = guildRiderSeriesSelect.IsSeriesValid();

            // 入力値チェック
            {
                // ギルド名
                if (guildNameInput.IsEmpty()) {
                    // Each check shows one popup, clears isRequest so the user can retry, and ends
                    // the coroutine, so only the first failing check is reported. For example, an
                    // empty name together with an over-long comment shows only the name error.
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_TEXT_NAME");
                    isRequest = false;
                    yield break;
                }
                if (guildNameInput.IsExceedLen()) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_NAME_OVER");
                    isRequest = false;
                    yield break;
                }
                if (!guildNameInput.IsValidateString()) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_NAME_INVALID");
                    isRequest = false;
                    yield break;
                }

                // コメント
                if (guildCommentInput.IsEmpty()) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_TEXT_COMMENT");
                    isRequest = false;
                    yield break;
                }
                if (guildCommentInput.IsExceedLen()) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_COMMENT_OVER");
                    isRequest = false;
                    yield break;
                }
                if (!guildCommentInput.IsValidateString()) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_COMMENT_INVALID");
                    isRequest = false;
                    yield break;
                }

                // ライダーシリーズ
                if (!guildRiderSeriesValid) {
                    ShowErrorPopup("GUILD_ESTABLISH_ERROR_POPUP_TEXT_SERIES");
                    isRequest = false;
                    yield break;
                }
            }

            // Waits for the create call. The service leaves its result in GuildInfoResponse, which
            // is read right after.
            yield return StartCoroutine(guildService.RequestGuildCreate(
                guildNameInput.GetText(),
                guildActivityStyleId,
                guildRequestLevel,
                guildCommentInput.GetText(),
                guildRiderSeriesId
                ));
            
            var response = guildService.GuildInfoResponse;
            // A missing or error response only clears the flag. No popup is shown from here.
            if (response == null || response.IsError) {
                isRequest = false;
                yield break;
            }
            // The user is marked as a member of the new guild before the popup opens, so this
            // holds even if the popup is never closed.
            UserData.OwnUser.SetJoinGuild(response.guild);

            // Built from the response's member record and guild, with the master flag off, an
            // empty ability list and the callback from Init's GuildCommon, so the screen that
            // opened this form receives the new guild.
            var newGuild = GuildCommon.Create(response.guild_member, response.guild, false, new List<GuildAbility>(), guildCommon.updateAction);
            ShowConfirmPopup(newGuild);
        }

        // 確認ポップアップ
        private void ShowConfirmPopup(GuildCommon newGuild)
        {
            // Created on first use and reused for every later popup until Release.
            if (commonPopup == null) {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            Hashtable args = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            args.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("GUILD_ESTABLISH_CONFIRM_POPUP_TEXT"));

            Singleton<SceneManager>.Instance.AddPopup(
                commonPopup,
                Singleton<LocaleTextManager>.Instance.GetText("GUILD_ESTABLISH_CONFIRM_POPUP_TITLE"),
                (p) => {
                    // The new guild is reported and the flag cleared only when the popup closes,
                    // so the establish button stays blocked while the popup is open.
                    newGuild.UpdateGuild();
                    isRequest = false;
                },
                args);
        }

        // エラーポップアップ
        private void ShowErrorPopup(string textKey)
        {
            if (commonPopup == null) {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            Hashtable args = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            args.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText(textKey));

            // The error popup has no close handler because isRequest was already cleared before it
            // was shown.
            Singleton<SceneManager>.Instance.AddPopup(
                commonPopup,
                Singleton<LocaleTextManager>.Instance.GetText("GUILD_ESTABLISH_ERROR_POPUP_TITLE"),
                null,
                args);
        }
    }
}
