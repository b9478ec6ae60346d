/*
 * Wipe transition that slides this object across the screen with iTween. Show places it 4800 units
 * to the right and moves it linearly to x 0 in half a second. Hide turns it 180 degrees and moves
 * it to x -4800, then turns it back and hides the image. Each coroutine waits the tween's own
 * length, so it ends when the movement does.
 */
using System.Collections;
using UnityEngine;
namespace UI
{
	namespace TransitionEffect
	{
		public class WipeTransitionEffect : TransitionEffectBase
		{
			private readonly Vector3 startPos = new Vector3(4800f, 0f, 0f);
			private readonly Vector3 startScale = new Vector3(3.6f, 3f, 0f);
			private const float moveTime = 0.5f;
			private const float destinationX = 0f;
			private const float endPosX = -4800f;
			[SerializeField]
			private UnityEngine.UI.Image combImage;
			public override IEnumerator Show()
			{
				combImage.enabled = true;
				base.transform.localPosition = this.startPos;
				base.transform.localScale = this.startScale;
				iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
				{
					"x",
					destinationX,
					"time",
					moveTime,
					"isAnchors",
					true,
					"easetype",
					iTween.EaseType.linear
				}));
				yield return new WaitForSeconds(moveTime);
				yield break;
			}
			public override IEnumerator Hide()
			{
				// The turn is undone after the wait, so the next Show starts unrotated.
				base.transform.Rotate(new Vector3(0f, 0f, 180f));
				iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
				{
					"x",
					endPosX,
					"time",
					moveTime,
					"isAnchors",
					true,
					"easetype",
					iTween.EaseType.linear
				}));
				yield return new WaitForSeconds(moveTime);
				// The image stays visible until the slide has finished, then is hidden.
				combImage.enabled = false;
				base.transform.Rotate(new Vector3(0f, 0f, 180f));
				yield break;
			}
		}
	}
}
