/*
 * Popup that shows a title and body text taken from a Hashtable keyed by the Keys enum. Opening
 * resets the window to its original size and slides it from a start position to its original
 * position over 0.3 s, while hiding uses the base animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;

namespace UI.Module.Common
{
    public class DetailPopup : PopupBase
    {
        /// <summary>
        /// Keys are looked up as boxed enum values, so a string or int key with the same name or
        /// number does not match.
        /// </summary>
        public enum Keys
        {
            ContentTitle,
            Content,
        }

        [SerializeField]
        protected Text contentTitleText;
        [SerializeField]
        protected Text contentText;

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);
            SetupText(datas);
        }

        protected virtual void SetupText(Hashtable datas)
        {
            // A missing key gives empty text, and every "#n" in the title is removed; for example,
            // "Skill#nInfo" becomes "SkillInfo".
            contentTitleText.text = (datas.ContainsKey(Keys.ContentTitle)) ? (datas[Keys.ContentTitle] as string).Replace("#n", string.Empty) : "";
            contentText.text = (datas.ContainsKey(Keys.Content)) ? (datas[Keys.Content] as string) : "";
        }

        protected override void OnStartShow()
        {
            base.OnStartShow();
            // Restores the window size before the show animation, so a size left by an earlier
            // showing does not carry over.
            contentTopRect.sizeDelta = originWindowSize;
        }

        protected override IEnumerator ShowAnimation()
        {
            // Keeps the current z and moves only x and y to the start point.
            contentTop.transform.localPosition = new Vector3(animationStartPos.x, animationStartPos.y, contentTop.transform.localPosition.z);
            iTween.MoveTo(contentTop, iTween.Hash("x", originWindowPos.x, "y", originWindowPos.y, "time", 0.3f, "isAnchors", true));
            // The wait matches the 0.3 s tween, so the coroutine ends when the slide has finished.
            yield return new WaitForSeconds(0.3f);
        }
        
        protected override IEnumerator HideAnimation()
        {
			yield return StartCoroutine (base.HideAnimation());
        }
    }
}
