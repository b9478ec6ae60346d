/*
 * Shows at most one rarity image: Awake hides them all, and SetRarity shows only the image whose
 * position matches the rarity.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Parts;

namespace UI.Parts
{
    public class RarityIcons : Controller
    {
        [SerializeField]
        Image[] images;

        protected override void Awake()
        {
            base.Awake();

            foreach (var image in images)
            {
                image.gameObject.SetActive(false);
            }
        }

        public void SetRarity(int rarity)
        {
            // Counting from 1, rarity 3 shows the third image; 0, negatives or values past the
            // array length hide every image.
            int index = 1;
            foreach (var image in images)
            {
                image.gameObject.SetActive(index == rarity);
                ++index;
            }
        }
    }
}
