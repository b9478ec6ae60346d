/*
 * Sets a balloon's text, tint and overall alpha. The text and image setters skip when their
 * reference is unassigned, but SetAlpha does not, so targetTransGroup has to be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common
{
    public class BoostBalloon : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup targetTransGroup = null;
        [SerializeField]
        private Text targetText = null;
        [SerializeField]
        private Image chnageColorImage = null;

        public void SetText(string text, Color color)
        { 
            if( this.targetText != null )
            {
                this.targetText.text = text;
                this.targetText.color = color;
            }
        }

        public void SetImageColor(Color color)
        {
            if( this.chnageColorImage != null )
            {
                this.chnageColorImage.color = color;
            }
        }

        public void SetAlpha( float alpha )
        {
            // CanvasGroup alpha multiplies the alpha of every graphic under the group.
            this.targetTransGroup.alpha = alpha;
        }
    }
}
