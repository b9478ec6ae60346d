// Stand-in for the Xffect effect system (namespace Xft): XffectComponent, a plain effect that draws
// nothing. It keeps its play state and scale, counts its time through the engine's frame loop and,
// when LifeTime (seconds, -1 for ever) is over or a smooth stop has faded, deactivates its object,
// destroying it when AutoDestroy is set.
using UnityEngine;

namespace Xft
{
	public class XffectComponent : MonoBehaviour
	{
		public float LifeTime = -1f;
		public bool AutoDestroy;
		public float Scale = 1f;
		public Camera MyCamera;

		private float elapsed;
		private float stopFadeLeft = -1f;

		public bool Initialized { get; private set; }
		public bool IsPlaying { get; private set; }
		public float ElapsedTime { get { return elapsed; } }

		public static void SetActive(GameObject obj, bool flag)
		{
			obj.SetActive(flag);
		}

		public void Initialize()
		{
			Initialized = true;
			Reset();
		}

		/// <summary>Shows the effect and plays it from the start.</summary>
		public void Active()
		{
			if (!Initialized)
			{
				Initialize();
			}
			gameObject.SetActive(true);
			Reset();
		}

		public void DeActive()
		{
			IsPlaying = false;
			gameObject.SetActive(false);
		}

		public void Reset()
		{
			elapsed = 0f;
			stopFadeLeft = -1f;
			IsPlaying = true;
			foreach (EffectLayer layer in GetComponentsInChildren<EffectLayer>(true))
			{
				layer.Reset();
			}
		}

		/// <summary>Stops emitting; the effect ends once fadeTime has passed.</summary>
		public void StopSmoothly(float fadeTime)
		{
			foreach (EffectLayer layer in GetComponentsInChildren<EffectLayer>(true))
			{
				layer.StopEmit();
			}
			stopFadeLeft = fadeTime;
		}

		private void OnEnable()
		{
			if (Initialized && !IsPlaying)
			{
				Reset();
			}
		}

		private void Update()
		{
			if (!IsPlaying)
			{
				return;
			}
			elapsed += Time.deltaTime;
			if (stopFadeLeft >= 0f)
			{
				stopFadeLeft -= Time.deltaTime;
				if (stopFadeLeft <= 0f)
				{
					End();
				}
				return;
			}
			if (LifeTime > 0f && elapsed >= LifeTime)
			{
				End();
			}
		}

		private void End()
		{
			DeActive();
			if (AutoDestroy)
			{
				Destroy(gameObject);
			}
		}
	}
}
