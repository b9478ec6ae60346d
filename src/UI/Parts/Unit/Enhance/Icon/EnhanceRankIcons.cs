/*
 * Row of rank star images. SetRanks shows only the stars whose 1-based position is above rankBase
 * and at most rankEnhanced, so only the gained ranks appear. All stars start hidden in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Unit.Enhance.Icon
{
    public class EnhanceRankIcons : Controller
    {
        [SerializeField] private Image[] images;

        protected override void Awake()
        {
          HideRanks();
        }

        public void SetRanks(int rankBase, int rankEnhanced)
        {
            var Index = 1;
            foreach (Image image in images)
            {
                // With rankBase 3 and rankEnhanced 5, stars 4 and 5 show; if rankEnhanced is not
                // above rankBase, none show.
                var isShow = (Index > rankBase && Index <= rankEnhanced);
                image.gameObject.SetActive(isShow);
                ++Index;
            }
        }

        public void HideRanks()
        {
            foreach (Image image in images)
            {
                image.gameObject.SetActive(false);
            }
        }
    }
}
