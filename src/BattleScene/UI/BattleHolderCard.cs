/*
 * Fills a deck holder card's rider picture, HP gauge, gauge background and cost label from a
 * HolderCardData, and animates the card out of its holder and back with iTween. DeckOutAnimation
 * slides the card down to y = -200 over 0.3 s. When that finishes, iTween calls HolderInAnimation
 * by name on this GameObject, which snaps the card to (0, -200) and slides it up to y = 20.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BattleScene.UI
{
    /// <summary>
    /// Carries one card's display inputs; the HP gauge arrives as an Image so that both its sprite
    /// and its fill amount can be copied.
    /// </summary>
    public class HolderCardData
    {
        public Sprite riderSprite;
        public Image hpGaugeImage;
        public Sprite gaugeBgSprite;
        public Text costText;
        public int index;
        public Vector3 position;

        public HolderCardData(Sprite riderSprite, Image hpGaugeSprite, Sprite gaugeBgSprite, Text costText, int index, Vector3 position)
        {
            this.riderSprite = riderSprite;
            this.hpGaugeImage = hpGaugeSprite;
            this.gaugeBgSprite = gaugeBgSprite;
            this.costText = costText;
            this.index = index;
            this.position = position;
        }
    }

    public class BattleHolderCard : MonoBehaviour
    {
        [SerializeField] Image riderImage;
        [SerializeField] Image hpGaugeImage;
        [SerializeField] Image gaugeBgImage;
        [SerializeField] Text costText;

        public int index { get; private set; }

        public void SetData(HolderCardData data)
        {
            riderImage.sprite = data.riderSprite;
            // Sprite and fillAmount are both taken from the data's Image, so the card's gauge
            // shows the same 0–1 fill ratio as the source.
            hpGaugeImage.sprite = data.hpGaugeImage.sprite;
            hpGaugeImage.fillAmount = data.hpGaugeImage.fillAmount;
            gaugeBgImage.sprite = data.gaugeBgSprite;
            // Only the text is copied from the data's Text; the data's Text itself is not shown
            // by this card.
            costText.text = data.costText.text;
            index = data.index;
        }

        const float tweenPosY = -200f;
        const float tweenTime = 0.3f;

        public void DeckOutAnimation()
        {
            // The "oncomplete" string has to match the HolderInAnimation method name; renaming
            // either one breaks the chained return slide.
            Hashtable tableTo = iTween.Hash("y", tweenPosY,
                "time", tweenTime,
                "easetype", iTween.EaseType.easeOutQuart,
                "isAnchors", true,
                "oncomplete", "HolderInAnimation",
                "oncompletetarget", this.gameObject);
            iTween.MoveTo(this.gameObject, tableTo);
        }

        public void HolderInAnimation()
        {
            // This starts from the same -200 the out-tween ended at, so both halves join up even
            // when HolderInAnimation is called on its own.
            this.gameObject.transform.localPosition = new Vector3(0f, tweenPosY);
            Hashtable tableTo = iTween.Hash("y", 20,
               "time", tweenTime,
               "easetype", iTween.EaseType.easeOutQuart,
               "isAnchors", true);
            iTween.MoveTo(this.gameObject, tableTo);
        }
    }
}
