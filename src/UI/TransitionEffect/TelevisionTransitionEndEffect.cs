/*
 * Plays a television-style closing transition over two black mask images and a blue line. Show
 * only enables the three images. Hide resets their scale, position and color, slides the line
 * horizontally with iTween, then fades it while both masks shrink to zero height, and finally
 * disables the images. Hide waits between phases, so it must run as a coroutine for the sequence
 * to play out.
 */
using System.Collections;
using UI.TransitionEffect;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
    public class TelevisionTransitionEndEffect : TransitionEffectBase
    {
        [SerializeField] private Image blackMaskUp;
        [SerializeField] private Image blackMaskDown;
        [SerializeField] private Image blueLine;

        private readonly Vector3 maskScale = new Vector3(1f, 1.2f, 1f);
        private readonly Vector3 lineScale = new Vector3(1f, .1f, 1f);
        /// <summary>
        /// The line starts at x -2000, and Hide slides it to lineDestinationX.
        /// </summary>
        private readonly Vector3 linePos = new Vector3(-2000f, .1f, 1f);

        private const float animationTime = 0.5f;
        private const float lineDestinationX = 0;
        private const float lineEndScaleY = 0.5f;

        public override IEnumerator Show()
        {
            ChangeEnabledEffects(true);
            yield return null;
        }

        public override IEnumerator Hide()
        {
            // 値初期化
            blackMaskUp.transform.localScale = maskScale;
            blackMaskDown.transform.localScale = maskScale;
            blueLine.transform.localPosition = linePos;
            blueLine.transform.localScale = lineScale;
            // Restores full opacity, because the previous Hide faded the line to clear.
            blueLine.color = Color.white;

            // 水平線を移動
            iTween.MoveTo(blueLine.gameObject, iTween.Hash(
                "x", lineDestinationX,
                "time", animationTime,
                "easetype", iTween.EaseType.linear
            ));

            // Waits as long as the slide tween, so the next phase starts once the line arrives.
            yield return new WaitForSeconds(animationTime);

            // 水平線を消して塗りつぶし画面を縮小
            iTween.ColorTo(blueLine.gameObject, Color.clear, animationTime);
            // Widens the line vertically from 0.1 to 0.5 while it fades.
            iTween.ScaleTo(blueLine.gameObject, iTween.Hash(
                "y", lineEndScaleY,
                "time", animationTime,
                "easetype", iTween.EaseType.linear
            ));
            iTween.ScaleTo(blackMaskUp.gameObject, iTween.Hash(
                "y", 0f,
                "time", animationTime,
                "easetype", iTween.EaseType.linear
            ));
            iTween.ScaleTo(blackMaskDown.gameObject, iTween.Hash(
                "y", 0f,
                "time", animationTime,
                "easetype", iTween.EaseType.linear
            ));

            yield return new WaitForSeconds(animationTime);
            // Disables the images only after every tween has had its full time.
            ChangeEnabledEffects(false);
        }

        private void ChangeEnabledEffects(bool isEnabled)
        {
            blackMaskUp.enabled = isEnabled;
            blackMaskDown.enabled = isEnabled;
            blueLine.enabled = isEnabled;
        }
    }
}
