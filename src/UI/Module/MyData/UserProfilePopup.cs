/*
 * Shows another user's profile from a UserProfile passed under Keys.Profile and, when allowed,
 * lets the viewer send that user a guild scout. UpdateView fills every field. OnGuildScout sends
 * one scout request at a time; on success it opens a confirmation message, and that message's
 * callback allows another request. The confirmation popup is created on the first success and
 * destroyed in Destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;
using UI.Parts.Common.Icon;
using UI.Module.Common;
using UI.Module.Rider.Deck;
using App.Model;
using System.Collections;
using App.Service;
using System;

namespace UI.Module.MyData
{
    public class UserProfilePopup : PopupBase
    {
        public enum Keys
        {
            Profile
        }

        [SerializeField]
        private Text idText;
        [SerializeField]
        private Text nicknameText;
        [SerializeField]
        private Text commentText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Image expGauge;
        [SerializeField]
        private Text lastLoginText;
        [SerializeField]
        private Text guildNameText;
        [SerializeField]
        private IconContent userIcon;
        [SerializeField]
        private IconContent favoriteIcon;
        [SerializeField]
        private Text deckScore;
        [SerializeField]
        private DeckIconModule deckIconModule;
        [SerializeField]
        private Button guildScoutButton;

        private UserProfile profile;
        private ConfirmPopup commonPopup;
        /// <summary>
        /// Set while a scout request or its confirmation is open, so repeat scouts are blocked.
        /// </summary>
        private bool isRequest;

        /// <summary>
        /// When this is null, the scout button stays hidden.
        /// </summary>
        public Func<bool> funcCanGuildScout { private get; set; }

        private GuildService service = new GuildService();

        public override void Initialize()
        {
            if (IsInitialize) { return; }
            base.Initialize();
        }

        public override void Destroy()
        {
            if (commonPopup != null)
            {
                Destroy(commonPopup.gameObject);
                commonPopup = null;
            }
        }

        public override void UpdateView(Hashtable datas)
        {
            profile = datas[Keys.Profile] as UserProfile;
            if (profile == null || profile.user == null)
            {
                Debug.LogError("profile or user is null.");
                return;
            }

            // The id line shows only when the profile is the viewer's own, matched by display uid.
            idText.gameObject.SetActive(profile.user.disp_uid == UserData.OwnUser.disp_uid);
            idText.text = profile.IdText;
            nicknameText.text = profile.user.nickname;
            commentText.text = profile.user.comment;
            levelText.text = profile.user.level.ToString();
            expGauge.fillAmount = profile.user.GetNextLevelProgress();
            lastLoginText.text = profile.LastLoginText;
            guildNameText.text = profile.GuildNameText;
            userIcon.SetIconContent(profile.user.icon_id);
            favoriteIcon.SetIconContent(profile.FavoriteRider);
            deckIconModule.CreateIcons(profile.riders);
            deckScore.text = Deck.CalcRating(profile.riders).ToString();

            // The button shows only for a user who is in no guild, and only when the check exists
            // and returns true. Interactable is restored here because a previous scout turned it
            // off.
            guildScoutButton.gameObject.SetActive(!profile.IsJoinGuild && (funcCanGuildScout != null ? funcCanGuildScout() : false));
            guildScoutButton.interactable = true;
        }

        public void OnGuildScout()
        {
            if (profile == null || profile.user == null) { Debug.LogError("profile or user is null."); return; }
            if (isRequest) { return; }
            isRequest = true;
            guildScoutButton.interactable = false;
            // The uid is narrowed to int for the request.
            StartCoroutine(GuildScoutRequest((int)profile.user.uid));
        }

        private IEnumerator GuildScoutRequest(int uid)
        {
            yield return StartCoroutine(service.RequestGuildUserScout(uid));

            CommonResponse response = service.GuildCommonResponse;
            // On failure the flag is cleared so that another tap can try again.
            if (response == null || response.IsError) { isRequest = false; yield break; }

            if (commonPopup == null)
            {
                commonPopup = ModuleFactory.CreateModule<ConfirmPopup>();
            }
            // Starts from the simple-message preset and adds an OK-only button type and the scout
            // notice text.
            Hashtable datas = ConfirmPopup.GetPreset(ConfirmPopup.PresetKey.SimpleMessage);
            datas.Add(ConfirmPopup.keys.Type, ConfirmPopup.ButtonType.OK);
            datas.Add(ConfirmPopup.keys.Note, Singleton<LocaleTextManager>.Instance.GetText("USER_PROFILE_GUILD_SCOUT_POPUP_TEXT"));

            Singleton<SceneManager>.Instance.AddPopup(
                commonPopup
                , Singleton<LocaleTextManager>.Instance.GetText("USER_PROFILE_GUILD_SCOUT_POPUP_TITLE")
                , ((PopupBase p) =>
                {
                    // Clearing the flag only here keeps further scouts blocked until this
                    // confirmation's callback runs.
                    isRequest = false;
                })
                , datas);
        }
    }
}
