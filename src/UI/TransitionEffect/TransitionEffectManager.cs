/*
 * Plays screen transition effects one at a time. Show first hides any effect already showing, then
 * picks the canvas for the requested type and instantiates that type's prefab under it on first
 * use, reusing the instance afterwards. Hide runs the current effect's Hide and forgets it, while
 * Clear destroys every cached instance so the next Show builds new ones. Show and Hide are
 * coroutines and start their nested steps on this MonoBehaviour.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TransitionEffect
{
	public class TransitionEffectManager : MonoBehaviour
	{
		/// <summary>
		/// Each prefab needs the matching effect component on its root, since GetSelectedEffect
		/// reads it with GetComponent.
		/// </summary>
		[SerializeField]
		private GameObject noneTransitionPrefab = null;

		[SerializeField]
		private GameObject fadeTransitionPrefab = null;

		[SerializeField]
		private GameObject wipeTransitionPrefab = null;

		[SerializeField]
		private GameObject noiseTransitionPrefab = null;

		[SerializeField]
		private GameObject televisionTransitionPrefab = null;

		[SerializeField]
		private GameObject televisionTransitionEndPrefab = null;

		private NoneTransitionEffect noneTransitionEffect = null;
		private FadeTransitionEffect fadeTransitionEffect = null;
		private WipeTransitionEffect wipeTransitionEffect = null;
		private NoiseTransitionEffect noiseTransitionEffect = null;
		private TelevisionTransitionEffect televisionTransitionEffect = null;
		private TelevisionTransitionEndEffect televisionTransitionEndEffect = null;

		/// <summary>
		/// Parent for new instances, set by SetViewRoot right before GetSelectedEffect in Show.
		/// </summary>
		private GameObject viewRoot = null;
		/// <summary>
		/// The effect shown last and not yet hidden, or null.
		/// </summary>
		private TransitionEffectBase showingEffect = null;

		public IEnumerator Show(EffectType type)
		{
			// Hiding first keeps two effects from showing at once; when none is showing, Hide ends
			// immediately.
			yield return StartCoroutine(Hide());

			// This must precede GetSelectedEffect because a first-time instance is parented to
			// viewRoot.
			SetViewRoot(type);
			showingEffect = GetSelectedEffect(type);
			yield return StartCoroutine(showingEffect.Show());
		}

		public IEnumerator Hide()
		{
			if (showingEffect == null)
				yield break;

			yield return StartCoroutine(showingEffect.Hide());
			showingEffect = null;
		}

		/// <summary>
		/// Destroys each cached effect object and nulls its reference so the next Show instantiates
		/// a fresh one; Unity performs the Destroy at the end of the frame.
		/// </summary>
		public void Clear()
		{
			if (noneTransitionEffect != null)
				Destroy(noneTransitionEffect.gameObject);
			if (fadeTransitionEffect != null)
				Destroy(fadeTransitionEffect.gameObject);
			if (wipeTransitionEffect != null)
				Destroy(wipeTransitionEffect.gameObject);
			if (noiseTransitionEffect != null)
				Destroy(noiseTransitionEffect.gameObject);
			if (televisionTransitionEffect != null)
				Destroy(televisionTransitionEffect.gameObject);
			if (televisionTransitionEndEffect != null)
				Destroy(televisionTransitionEndEffect.gameObject);

			noneTransitionEffect = null;
			fadeTransitionEffect = null;
			wipeTransitionEffect = null;
			noiseTransitionEffect = null;
			televisionTransitionEffect = null;
			televisionTransitionEndEffect = null;
		}

		/// <summary>
		/// None and Fade go on BackGround, Wipe and Noise on PackageFront, the television start on
		/// Overlay and its end on ForeFront. An unknown type only logs and leaves viewRoot
		/// unchanged.
		/// </summary>
		private void SetViewRoot(EffectType type)
		{
			switch (type)
			{
			case EffectType.None:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.BackGround);
				break;
			case EffectType.Fade:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.BackGround);
				break;
			case EffectType.Wipe:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.PackageFront);
				break;
			case EffectType.Noise:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.PackageFront);
				break;
			case EffectType.TelevisionStart:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.Overlay);
				break;
			case EffectType.TelevisionEnd:
				viewRoot = Singleton<SceneManager>.Instance.GetCanvas(CanvasLabel.ForeFront);
				break;
			default:
				Debug.LogError("Transition Type: " + type + " is Null");
				break;
			}
		}

		/// <summary>
		/// Instantiates a type's prefab only when its cache is null, which, through Unity's
		/// overloaded ==, also covers an instance that was destroyed. An unknown type logs and
		/// returns null.
		/// </summary>
		private TransitionEffectBase GetSelectedEffect(EffectType type)
		{
			GameObject spawnObj = null;

			switch (type)
			{
			case EffectType.None:
				if (noneTransitionEffect == null)
				{
					spawnObj = MakeUIObject(noneTransitionPrefab, false, false);
					noneTransitionEffect = spawnObj.GetComponent<NoneTransitionEffect>();
				}
				return noneTransitionEffect;

			case EffectType.Fade:
				if (fadeTransitionEffect == null)
				{
					spawnObj = MakeUIObject(fadeTransitionPrefab, false, false);
					fadeTransitionEffect = spawnObj.GetComponent<FadeTransitionEffect>();
				}
				return fadeTransitionEffect;

			case EffectType.Wipe:
				if (wipeTransitionEffect == null)
				{
					spawnObj = MakeUIObject(wipeTransitionPrefab, false, false);
					wipeTransitionEffect = spawnObj.GetComponent<WipeTransitionEffect>();
				}
				return wipeTransitionEffect;
				
			case EffectType.Noise:
				if (noiseTransitionEffect == null)
				{
					spawnObj = MakeUIObject(noiseTransitionPrefab, false, false);
					noiseTransitionEffect = spawnObj.GetComponent<NoiseTransitionEffect>();
				}
				return noiseTransitionEffect;

			case EffectType.TelevisionStart:
				if (televisionTransitionEffect == null)
				{
					spawnObj = MakeUIObject(televisionTransitionPrefab, false, false);

					televisionTransitionEffect = spawnObj.GetComponent<TelevisionTransitionEffect>();
				}
				return televisionTransitionEffect;

			case EffectType.TelevisionEnd:
				if (televisionTransitionEndEffect == null)
				{
					spawnObj = MakeUIObject(televisionTransitionEndPrefab, false, false);

					televisionTransitionEndEffect = spawnObj.GetComponent<TelevisionTransitionEndEffect>();
				}
				return televisionTransitionEndEffect;

			default:
				Debug.LogError("Transition Type: " + type + " is Null");
				return null;
			}
		}

		/// <summary>
		/// Passing false to SetParent keeps the prefab's local layout relative to the canvas. Every
		/// call here passes false for both flags, so the centre-anchor reset (which collapses the
		/// rect to zero size) and the clear Image colour are never applied.
		/// </summary>
		private GameObject MakeUIObject(GameObject prefab, bool isSetRect, bool isTransparent)
		{
			GameObject spawnObject = Instantiate(prefab);
			spawnObject.transform.SetParent(viewRoot.transform, false);
			spawnObject.transform.localScale = Vector3.one;

			if (isSetRect)
			{
				var spawnRectTransform = spawnObject.GetComponent<RectTransform>();
				spawnRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
				spawnRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
				spawnRectTransform.offsetMin = new Vector2(0, 0);
				spawnRectTransform.offsetMax = new Vector2(0, 0);
			}

			if (isTransparent)
				spawnObject.GetComponent<Image>().color = Color.clear;

			return spawnObject;
		}
	}
}
