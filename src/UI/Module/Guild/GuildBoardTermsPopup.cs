/*
 * Shows a terms popup whose two terms buttons open a webview, whose disagree button closes it, and
 * whose agree button sends an accept request and closes it only on success. IsAgreed tells the
 * caller the result, and isInputDisabled blocks repeated taps while the request runs.
 */
using System.Collections;
using System.Collections.Generic;
using App.Service;
using UI.Module.Common.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Guild
{
    public class GuildBoardTermsPopup : PopupBase
    {
        /// <summary>
        /// Is agreed
        /// </summary>
        public bool IsAgreed { get; private set; }

        /// <summary>
        /// Terms Button
        /// </summary>
        [SerializeField]
        private Button termsButton;

        /// <summary>
        /// Terms bbs Button
        /// </summary>
        [SerializeField]
        private Button termsbbsButton;

        /// <summary>
        /// Agree Button
        /// </summary>
        [SerializeField]
        private Button agreeButton;

        /// <summary>
        /// Disagree Button
        /// </summary>
        [SerializeField]
        private Button disagreeButton;

        /// <summary>
        /// Input disabled
        /// </summary>
        private bool isInputDisabled = false;

        /// <summary>
        /// Service
        /// </summary>
        private TermService service = new TermService();

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialize) return;
            base.Initialize();

            this.termsButton.onClick.AddListener(() =>
            {
                // One terms button opens an absolute link in the webview, the other a relative
                // path.
                Singleton<SceneManager>.Instance.ShowWebviewAbsoluteUrl("https://legal.example/terms/game");
            });

            this.termsbbsButton.onClick.AddListener(() =>
            {
                Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl("webview/law/termsbbs");
            });

            this.agreeButton.onClick.AddListener(this.OnAssept);
            this.disagreeButton.onClick.AddListener(this.OnClickClose);
        }

        /// <summary>
        /// Update view.
        /// </summary>
        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);

            // Both flags are reset on each show so a previous agreement does not carry over.
            this.IsAgreed = false;
            this.isInputDisabled = false;
        }

        /// <summary>
        /// On assept
        /// </summary>
        private void OnAssept()
        {
            // Taps while a request is in flight are ignored.
            if (this.isInputDisabled)
            {
                return;
            }
            this.isInputDisabled = true;

            StartCoroutine(RequestAccept());
        }

        /// <summary>
        /// Request accept
        /// </summary>
        private IEnumerator RequestAccept()
        {
            yield return this.service.RequestBbsAccept();
            var result = this.service.ResponseAccept;

            // IsAgreed is set and the popup closes only when a response arrives without error.
            if (result != null && !result.IsError)
            {
                this.IsAgreed = true;
                this.OnClickClose();
            }

            // Input is enabled again after either outcome, so a failed accept can be retried.
            this.isInputDisabled = false;
        }
    }
}
