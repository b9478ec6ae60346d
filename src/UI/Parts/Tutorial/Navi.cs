/*
 * Tutorial navigator made of a character image and a speech balloon, driven by coroutines. Appear
 * slides the character in from x = ±980, fades it in, or simply shows it. Exit plays the reverse
 * tween and, once that finishes, Init hides the object and restores the positions captured in
 * Awake. Message shows the balloon, types the text out one pop every 0.05 s, then waits for a tap
 * before hiding the balloon. MessageSkip and MessageTap clear the typing and tap flags that
 * Message polls.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UI.Parts.Tutorial
{
    /// <summary>
    /// ナビゲータ
    /// </summary>
    public class Navi : MonoBehaviour
    {
        [SerializeField] protected Image chara;
        [SerializeField] protected Balloon ballon;
        private const float MessageFrameSec = 0.05f;
        private const float CharaHideX = 980f;
        protected bool isTypingWait = false;
        protected bool isTapWait = false;
        /// <summary>
        /// Captured in Awake before any tween moves the images, and restored by Init and after each
        /// message.
        /// </summary>
        protected Vector3 charaDefaultPos = Vector3.zero;
        protected Vector3 ballonDefaultPos = Vector3.zero;

        public bool IsTypingWait { get { return isTypingWait; } }
        public bool IsTapWait { get { return isTapWait; } }

        private void Awake()
        {
            this.charaDefaultPos = chara.transform.localPosition;
            this.ballonDefaultPos = ballon.transform.localPosition;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init()
        {
            // Hides the navigator and restores the default positions and color; Exit calls this
            // only after its tween finishes.
            this.gameObject.SetActive(false);
            chara.transform.localPosition = charaDefaultPos;
            chara.color = Color.white;
            ballon.transform.localPosition = ballonDefaultPos;
        }

        /// <summary>
        /// ナビゲータ出現
        /// </summary>
        public IEnumerator Appear(int setPosX, NaviManager.AnimationType animeType)
        {
            // The balloon stays hidden until Message shows it.
            ballon.gameObject.SetActive(false);
            RectTransform rectTransform = chara.GetComponent<RectTransform>();
            // The offset is added to the current anchored position, and the slide target below is
            // read after this shift.
            rectTransform.anchoredPosition3D += new Vector3(setPosX, 0);

            switch (animeType)
            {
                case NaviManager.AnimationType.SlideRight:
                case NaviManager.AnimationType.SlideLeft:
                    // The shifted position becomes the slide target, then the character jumps
                    // off-screen, keeping y. SlideRight starts it at x = 980 and SlideLeft at x =
                    // -980.
                    Vector3 movePos = rectTransform.anchoredPosition3D;
                    rectTransform.anchoredPosition3D = (animeType == NaviManager.AnimationType.SlideRight)
                        ? new Vector3(CharaHideX, movePos.y)
                        : new Vector3(CharaHideX * -1f, movePos.y);
                    // The object is activated only after the start position or color has been set.
                    this.gameObject.SetActive(true);
                    Slide(chara, movePos.x, 0.5f);
                    break;

                case NaviManager.AnimationType.Fade:
                    // The character starts fully transparent and tweens to white over 1 s.
                    chara.color = Color.clear;
                    this.gameObject.SetActive(true);
                    iTween.ColorTo(chara.gameObject, iTween.Hash(
                        "color", Color.white,
                        "time", 1.0f));
                    break;

                default:
                    this.gameObject.SetActive(true);
                    break;
            }

            // Tweens run on their own, so this coroutine returns at once instead of waiting for
            // the animation.
            yield break;
        }

        /// <summary>
        /// ナビゲータ退場
        /// </summary>
        public IEnumerator Exit(NaviManager.AnimationType animeType)
        {
            switch (animeType)
            {
                case NaviManager.AnimationType.SlideRight:
                case NaviManager.AnimationType.SlideLeft:
                    // The character slides toward the named side: x = 980 for SlideRight, -980 for
                    // SlideLeft.
                    float setX = (animeType == NaviManager.AnimationType.SlideRight) ? CharaHideX : CharaHideX * -1f;
                    // Init runs from OnTweenFinishCallback when the tween completes, so the object
                    // stays active during the exit animation.
                    Slide(chara, setX, 0.5f, "OnTweenFinishCallback", () =>
                    {
                        this.Init();
                    });
                    break;

                case NaviManager.AnimationType.Fade:
                    // A 1000 ms fade to clear, which is 1 s after Fade divides by 1000.
                    Fade(chara, 1000f, Color.clear, "OnTweenFinishCallback", () =>
                    {
                        this.Init();
                    });
                    break;

                default:
                    this.Init();
                    break;
            }

            yield break;
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public IEnumerator Message(string text, int x = 0, int y = 0)
        {
            // バルーンの位置変更
            ballon.transform.localPosition = new Vector3(x, y);

            // メッセジ再生
            var msg = new MessageTextData(text);
            // The full text is handed to ShowBalloon before typing starts.
            yield return StartCoroutine(ballon.ShowBalloon(msg.GetAll()));

            // タイピング待機
            isTypingWait = true;
            // MessageSkip clears isTypingWait, which ends typing on the next pass of the loop.
            bool isSkip = false;
            while (true)
            {
                if (!isTypingWait)
                {
                    // After a skip, msg.skip() runs and the loop shows at most one more pop before
                    // it ends.
                    isSkip = true;
                    msg.skip();
                }
                var data = msg.pop();
                // A null pop means the whole text has been shown.
                if (data == null)
                {
                    break;
                }
                ballon.ShowMessage(data);
                if (isSkip)
                {
                    break;
                }
                yield return new WaitForSeconds(MessageFrameSec);
            }

            // タップ待機
            isTypingWait = false;
            isTapWait = true;
            // The coroutine holds the balloon open until MessageTap clears the flag.
            yield return new WaitUntil(() => isTapWait == false);

            // バルーン非表示
            yield return StartCoroutine(ballon.HideBalloon());
            // Restores the balloon position that was changed at the start of this message.
            ballon.transform.localPosition = ballonDefaultPos;
        }

        public void MessageTap()
        {
            isTapWait = false;
        }

        public void MessageSkip()
        {
            isTypingWait = false;
        }

        private void Fade(Image image, float msec, Color color, string onComplete = null, System.Action onCompleteParams = null)
        {
            // msec is converted to seconds for iTween.
            Hashtable param = iTween.Hash("color", color, "time", msec / 1000f);
            if (onComplete != null)
            {
                // iTween calls this method name on this object, passing oncompleteparams as its
                // argument.
                param["oncomplete"] = onComplete;
                param["oncompletetarget"] = this.gameObject;
            }
            if (onCompleteParams != null)
            {
                param["oncompleteparams"] = onCompleteParams;
            }

            iTween.ColorTo(image.gameObject, param);
        }

        private void Slide(Image image, float moveX, float time, string onComplete = null, System.Action onCompleteParams = null)
        {
            // Eases out exponentially over time seconds toward x = moveX.
            Hashtable param = iTween.Hash("x", moveX, "time", time, "easetype", iTween.EaseType.easeOutExpo, "isAnchors", true);
            if (onComplete != null)
            {
                param["oncomplete"] = onComplete;
                param["oncompletetarget"] = this.gameObject;
            }
            if (onCompleteParams != null)
            {
                param["oncompleteparams"] = onCompleteParams;
            }

            iTween.MoveTo(image.gameObject, param);
        }

        /// <summary>
        /// Named target of the iTween completion; it runs the action passed as oncompleteparams and
        /// ignores null.
        /// </summary>
        private void OnTweenFinishCallback(System.Action action)
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
