/*
 * Animates a button's glow with iTween. The idle loop fades addImage in and out forever, with the
 * oncomplete of each half calling the other by name on this object. PushAnimation cuts the glow,
 * flashes addImage and the text outline to white, then fades them and baseImage out. When
 * isAutoTransition is set it fades baseImage back and restarts the idle loop; otherwise
 * InitAnimation restores both images and the loop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common
{
    public class AnimationButton : MonoBehaviour
    {
        [SerializeField]
        bool isAutoTransition = false;
        [SerializeField]
        Image pushImage;
        [SerializeField]
        Image baseImage;
        [SerializeField]
        Image addImage;
        [SerializeField]
        Text buttonText;

        void Start()
        {
            this.IdelAnimation();
        }

        void InIllumine()
        {
            // One idle cycle lasts 2.4 seconds: a 0.4-second delay, a 1.2-second fade to white
            // here, then 0.8 seconds back to clear in OutIllumine.
            iTween.ColorTo(this.addImage.gameObject, iTween.Hash(
                "color", Color.white,
                "time", 0.8f*1.5f,
                "delay", 0.4f,
                "easetype", iTween.EaseType.linear,
                "oncomplete", "OutIllumine",
                "oncompletetarget", gameObject
                )
            );
        }

        void OutIllumine()
        {
            iTween.ColorTo(this.addImage.gameObject, iTween.Hash(
                "color", Color.clear,
                "time", 0.8f,
                "easetype", iTween.EaseType.linear,
                "oncomplete", "InIllumine",
                "oncompletetarget", gameObject
                )
            );
        }
        //Idle状態のアニメーション
        public void IdelAnimation()
        {
            //Green波状態
            InIllumine();
        }

        //プッシュ状態のアニメーション
        public void PushAnimation()
        {
            //Green波消し
            iTween.ColorTo(this.addImage.gameObject, Color.clear, 0f);
            // Timeline from the push: the flash runs from 0.05 to 0.15 seconds, the fade-out from
            // 0.15 to 0.45, and with auto transition the base image returns from 0.45 to 0.75.
            float time = 0.1f;
            float delay = 0.05f;
            //Blue波表示
            iTween.ColorTo(this.addImage.gameObject, iTween.Hash(
                "color", Color.white,
                "time", time,
                "delay", delay,
                "easetype", iTween.EaseType.linear
                )
            );

            //文字アウトライン白
            var outline = buttonText.GetComponent<Outline>().effectColor;
            // The start color is read when PushAnimation runs, and each frame the interpolated
            // color is sent to UpdateOutlineEffectColor by name; buttonText needs an Outline
            // component.
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", outline,
                "to", Color.white,
                "time", time,
                "delay", delay,
                "onupdate", "UpdateOutlineEffectColor"
                ));

            //Blue波消し
            delay += time;
            time = 0.3f;
            iTween.ColorTo(this.baseImage.gameObject, iTween.Hash(
                "color", Color.clear,
                "time", time,
                "delay", delay, //ここからスタートする
                "easetype", iTween.EaseType.linear
                )
            );

            iTween.ColorTo(this.addImage.gameObject, iTween.Hash(
                "color", Color.clear,
                "time", time,
                "delay", delay, //ここからスタートする
                "easetype", iTween.EaseType.linear
                )
            );

            //文字アウトライン消し
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", Color.white,
                "to", Color.clear,
                "time", time,
                "delay", delay,
                "onupdate", "UpdateOutlineEffectColor"
                ));

            //自動遷移処理
            //Green波表示→この場合のGreen波は微弱な表示具合
            delay += time;
            if (isAutoTransition)
            {
                time = 0.3f;

                iTween.ColorTo(this.baseImage.gameObject, iTween.Hash(
                    "color", Color.white,
                    "time", time,
                    "delay", delay //ここからスタートする
                    )
                );

                // InIllumine is called at once, so its 0.4-second delay counts from this call, not
                // from the 0.45-second mark.
                InIllumine();
            }
        }

        void UpdateOutlineEffectColor(Color color)
        {
            buttonText.GetComponent<Outline>().effectColor = color;
        }

        public void InitAnimation()
        {
            // A time of 0 snaps both images back to white before the idle loop restarts.
            iTween.ColorTo(this.baseImage.gameObject, Color.white, 0f);
            iTween.ColorTo(this.addImage.gameObject, Color.white, 0f);
            this.IdelAnimation();           
        }
    }
}
