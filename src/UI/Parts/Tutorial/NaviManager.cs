using System.Collections;
using UnityEngine;

namespace UI.Parts.Tutorial
{
	/// <summary>
	/// Holds the tutorial navigators, one standing on each side of the screen, and runs the one
	/// that is on screen. Tutorial commands give the side and animation as numbers, so the enum
	/// values follow the script: Direction 0 is left, AnimationType 0 is none.
	/// </summary>
	public class NaviManager : MonoBehaviour
	{
		public enum Direction
		{
			Left = 0,
			Right = 1,
		}

		public enum AnimationType
		{
			None = 0,
			SlideRight = 1,
			SlideLeft = 2,
			Fade = 3,
		}

		[SerializeField]
		private Navi leftNavi = null;

		[SerializeField]
		private Navi rightNavi = null;

		private Navi activeNavi = null;

		public void Init()
		{
			leftNavi.Init();
			rightNavi.Init();
			activeNavi = null;
		}

		public bool HasActiveNavi()
		{
			return activeNavi != null;
		}

		public Navi GetActiveNavi()
		{
			return activeNavi;
		}

		public IEnumerator Appear(Direction dir, int x, AnimationType animeType)
		{
			// Only one navigator talks at a time; the other side leaves at once.
			var next = dir == Direction.Left ? leftNavi : rightNavi;
			if (activeNavi != null && activeNavi != next)
			{
				activeNavi.Init();
			}
			activeNavi = next;
			yield return StartCoroutine(activeNavi.Appear(x, animeType));
		}

		public IEnumerator Exit(AnimationType animeType)
		{
			if (activeNavi == null)
			{
				yield break;
			}
			var navi = activeNavi;
			activeNavi = null;
			yield return StartCoroutine(navi.Exit(animeType));
		}

		public IEnumerator Message(string text, int x, int y)
		{
			if (activeNavi == null)
			{
				Debug.LogError("navi is not appeared.");
				yield break;
			}
			yield return StartCoroutine(activeNavi.Message(text, x, y));
		}
	}
}
