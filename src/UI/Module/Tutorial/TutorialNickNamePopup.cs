/*
 * Tutorial popup in which the player picks a nickname while the display uid and default name are
 * shown. Once the popup has shown, it fades in a set of outer objects and blinks a cursor image
 * that hides on input or focus. OK takes the name as parsed by StringUtil.GetGenericParsedText, or
 * the default name if that is empty, and confirms it in a reusable confirm popup before sending a
 * change-nickname request. On success it advances the tutorial step, stores the name on the own
 * user, fades the outer objects out and closes. The animeQueue counter tracks pending fades so the
 * close waits for them all.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace UI.Module.Tutorial
{
    public class TutorialNickNamePopup : UI.Module.Common.Popup.PopupBase
    {
        [SerializeField] private InputField nicknameField;
        [SerializeField] private Text defaultName;
        [SerializeField] private Text dispUidText;
        [SerializeField] private Image curosl;
        [SerializeField] private Button okButton;
        [SerializeField] private List<GameObject> outerObjects;
        [SerializeField] private InputField inputField;

        protected int animeQueue;
        protected UI.Module.Common.ConfirmPopup confirmPopup;
        /// <summary>
        /// True while at least one outer-object fade has not yet reported completion.
        /// </summary>
        protected bool IsInAnimation { get { return this.animeQueue > 0; } }

        public void ActivateInputField()
        {
            this.inputField.ActivateInputField();
            // The blinking cursor image is hidden as soon as the field takes focus.
            this.HideCursol();
        }

        /// <summary>
        /// ビュー更新
        /// </summary>
        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);

            dispUidText.text = UserData.OwnUser.disp_uid.ToString();
            defaultName.text = UserData.OwnUser.tutorial.default_name;
        }

        /// <summary>
        /// 遷移完了
        /// </summary>
        protected override void OnFinishShow()
        {
            base.OnFinishShow();

            this.SetVisibleOuterObjects(true);
            this.BlinkCurosl();
        }

        public override void Destroy()
        {
            if (this.confirmPopup != null)
            {
                this.confirmPopup.Destroy();
                GameObject.Destroy(this.confirmPopup.gameObject);
            }

            base.Destroy();
        }

        #region Event
        public void OnNameValueChange(string val)
        {
            this.HideCursol();
            // When the text parses to nothing, the field is cleared, so OnNameFieldEndEdit sees a
            // length of zero and restarts the cursor.
            if (StringUtil.GetGenericParsedText(val).Length <= 0)
            {
                nicknameField.text = string.Empty;
            }
        }

        public void OnNameFieldEndEdit()
        {
            // Blinking restarts only when the field is empty and the cursor is not already active.
            if (nicknameField.text.Length <= 0 && !curosl.gameObject.activeSelf)
            {
                this.BlinkCurosl();
            }
        }

        public void OnClickOK()
        {
            StartCoroutine(this.OnClickOKRoutine());
        }
        #endregion

        #region Coroutine
        protected IEnumerator OnClickOKRoutine()
        {
            // The button stays disabled through the confirm and the request. Cancel and failure
            // re-enable it, while success leaves it off as the popup closes.
            this.okButton.interactable = false;

            string parsedName = StringUtil.GetGenericParsedText(nicknameField.text);
            if (parsedName.Length <= 0)
            {
                // Blank or unparsable input submits the tutorial default name.
                parsedName = UserData.OwnUser.tutorial.default_name;
            }

            yield return this.ShowAndWaitConfirmPopup(parsedName);
            if (!this.confirmPopup.IsYes())
            {
                this.okButton.interactable = true;
                yield break;
            }

            yield return StartCoroutine(this.ExecuteNickNameInput(parsedName));
        }

        protected IEnumerator ShowAndWaitConfirmPopup(string nickname)
        {
            if (this.confirmPopup == null)
            {
                // Created once and reused on later OK presses; Destroy disposes of it together
                // with this popup.
                this.confirmPopup = ModuleFactory.CreateModule <UI.Module.Common.ConfirmPopup>() as UI.Module.Common.ConfirmPopup;
            }

            bool isClosed = false;
            // The localized text is a format string that receives the nickname as its only
            // argument.
            string confirmStr = string.Format(Singleton<LocaleTextManager>.Instance.GetText("TUTORIAL_NICKNAME_CONFIRM_TEXT"), nickname);

            Hashtable datas = UI.Module.Common.ConfirmPopup.GetPreset(UI.Module.Common.ConfirmPopup.PresetKey.SimpleConfirm);
            datas.Add(UI.Module.Common.ConfirmPopup.keys.Note, confirmStr);

            Singleton<SceneManager>.Instance.AddPopup(
                this.confirmPopup,
                Singleton<LocaleTextManager>.Instance.GetText("TUTORIAL_NICKNAME_CONFIRM_TITLE"),
                (p) => {
                    isClosed = true;
                },
                datas);

            // The close callback sets isClosed, so this resumes only once the popup has closed,
            // and the caller then reads IsYes.
            yield return new WaitUntil(() => { return isClosed; });
        }

        protected IEnumerator ExecuteNickNameInput(string nickName)
        {
            App.Service.UserService sv = new App.Service.UserService();
            yield return StartCoroutine(sv.RequestChangeNickname(nickName));

            // A missing response and an error response both count as failure, and no local state
            // is changed.
            if (sv.ResponseCommon == null || sv.ResponseCommon.IsError)
            {
                this.okButton.interactable = true;
                yield break;
            }

            // Local user data changes only after the server has accepted the name.
            TutorialManager.Instance.UpdateStep(TutorialManager.Step.Nickname);
            UserData.OwnUser.nickname = nickName;
            UserData.NotifyChangeOwnUser();

            // The popup closes only after the fade-out has finished.
            yield return this.SetVisibleOuterObjectsRoutine(false);
            this.OnClickClose();
        }
        #endregion

        #region Animation
        protected void BlinkCurosl()
        {
            // Any running tween is stopped first so repeated calls do not stack tweens on the
            // cursor.
            iTween.Stop(this.curosl.gameObject);
            this.curosl.color = Color.white;
            this.curosl.gameObject.SetActive(true);
            // The cursor loops between white and clear, 0.5 s per leg after a 0.2 s delay, until
            // HideCursol stops it.
            iTween.ColorTo(curosl.gameObject, iTween.Hash(
                "color", Color.clear,
                "time", 0.5f,
                "delay", 0.2f,
                "loopType", "pingpong"));
        }

        protected void HideCursol()
        {
            // An inactive cursor has no tween to stop.
            if (!this.curosl.gameObject.activeSelf)
            {
                return;
            }
            iTween.Stop(this.curosl.gameObject);
            this.curosl.gameObject.SetActive(false);
        }

        protected void SetVisibleOuterObjects(bool isActive)
        {
            if (this.outerObjects == null || this.outerObjects.Count <= 0)
            {
                return;
            }

            float time = 0.5f;
            // One hash is shared by every tween, and each completion calls OnCompleteAnimation on
            // this object.
            Color color = (isActive == true) ? Color.white : Color.clear;
            Hashtable hash = iTween.Hash(
                "color", color,
                "time", time,
                "oncomplete", "OnCompleteAnimation",
                "oncompletetarget", this.gameObject);

            // The counter starts at the list size, and each null entry subtracts one immediately.
            // For example, 3 objects with one null leave 2 pending fades. If every entry is null
            // the counter is 0, and the wait ends at once.
            this.animeQueue = this.outerObjects.Count;
            foreach (var obj in this.outerObjects)
            {
                if (obj == null)
                {
                    this.animeQueue--;
                    continue;
                }
                iTween.ColorTo(obj, hash);
            }
        }

        protected IEnumerator SetVisibleOuterObjectsRoutine(bool isActive)
        {
            this.SetVisibleOuterObjects(isActive);
            yield return new WaitUntil(() => { return !this.IsInAnimation; });
        }

        protected void OnCompleteAnimation()
        {
            // Clamped so that extra completion calls cannot push the counter below zero.
            this.animeQueue = Mathf.Max(this.animeQueue - 1, 0);
        }
        #endregion
    }
}
