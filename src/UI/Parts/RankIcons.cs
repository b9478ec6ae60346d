/*
 * Shows rank as a row of images, lighting the first rank images. It also whitens the last
 * background when the rider is fully ranked, and otherwise restores the background colour captured
 * in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;

namespace UI.Parts
{
	public class RankIcons : Controller {
		[SerializeField]
		private Image[] images;
		[SerializeField]
		private Image lastRankBgImage;

		private Color lastRankBgDefaultColor = Color.white;

		protected override void Awake ()
		{
			base.Awake ();
			foreach (Image image in images) {
				image.gameObject.SetActive (false);
			}

			if (lastRankBgImage != null) {
				// The inspector colour is saved so that SetRank can return to it after showing
				// white.
				lastRankBgDefaultColor = lastRankBgImage.color;
			}
		}

		public void SetRank (UserRider unit)
		{
			int index = 1;
			foreach (Image image in images) {
				// Image positions are counted from 1; for example, rank 3 with five images shows
				// the first three and hides the rest.
				image.gameObject.SetActive (index <= unit.rank);
				++index;
			}

			if (lastRankBgImage != null) {
				// White is used at max rank, or at the base rank limit when the unit is also
				// final-evolved.
				if (unit.IsMaxRank ()
					|| (unit.IsRankMaxBase () && unit.unit.IsFinalEvolve ())) {
					lastRankBgImage.color = Color.white;
				} else {
					lastRankBgImage.color = lastRankBgDefaultColor;
				}
			}
		}
	}
}
