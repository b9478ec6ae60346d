/*
 * Draws one mission row: its title, plus a check image that uses the on sprite when the mission is
 * cleared and the off sprite otherwise. DrawNothing shows the localized "none" text and hides the
 * image.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Module.QuestSelect
{
    public class MissionNode : MonoBehaviour
    {
        [SerializeField]
        private Image completeImage;
        [SerializeField]
        private Sprite onSprite;
        [SerializeField]
        private Sprite offSprite;
        [SerializeField]
        private Text nameText;

        public void Draw(Mission mission)
        {
            nameText.text = mission.title;
            // The image is enabled again here because DrawNothing may have disabled it earlier.
            completeImage.enabled = true;
            if (mission.cleared)
            {
                completeImage.sprite = onSprite;
            }
            else
            {
                completeImage.sprite = offSprite;
            }
        }

        public void DrawNothing()
        {
            nameText.text = LocaleTextManager.Instance.GetText("NONE");
            completeImage.enabled = false;
        }
    }
}
