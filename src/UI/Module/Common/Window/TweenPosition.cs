/*
 * Coroutine that places a RectTransform at a start anchored position and waits startDelay. It then
 * tweens the anchors to finishPos over showTime, waits that long, and invokes the optional
 * callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI.Module.Common.Window
{
    public class TweenPosition : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rect;

        public virtual void SetPosition(Vector3 pos)
        {
            if (this.rect == null)
            {
                return;
            }

            rect.anchoredPosition3D = pos;
        }

        public IEnumerator Play(Vector3 startPos, float startDelay, Vector2 finishPos, float showTime, UnityAction finishCallback = null)
        {
            // With no rect the coroutine ends at once and the callback is never invoked.
            if (this.rect == null)
            {
                yield break;
            }

            this.SetPosition(startPos);

            yield return new WaitForSeconds(startDelay);

            iTween.MoveTo(this.rect.gameObject, iTween.Hash(
                    "x", finishPos.x, 
                    "y", finishPos.y, 
                    "time", showTime,
                    "easetype", iTween.EaseType.easeOutQuint,
                    "isAnchors", true));

            // Waits for the tween's length rather than a completion event, so the callback runs at
            // about the time the move ends.
            yield return new WaitForSeconds(showTime);

            if (finishCallback != null) finishCallback();
        }
    }
}
