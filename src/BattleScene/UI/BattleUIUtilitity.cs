using System.Collections.Generic;
using UnityEngine;

namespace BattleScene.UI
{
	/// <summary>
	/// Helpers shared by the battle UI: render layers, world-to-canvas positions, the slide-in of
	/// the header and footer parts, and the SpriteStudio animations of the battle state effects.
	/// </summary>
	public static class BattleUIUtilitity
	{
		private const float SlideAnimationTime = 0.5f;

		/// <summary>
		/// Where each part moved by InitialAnimation belongs; SlideAnimation moves it back there.
		/// </summary>
		private static readonly Dictionary<GameObject, Vector3> slideHomePositions = new Dictionary<GameObject, Vector3>();

		public static void SetLayer(GameObject obj, int layer, bool includeChildren = false)
		{
			if (obj == null)
			{
				return;
			}
			obj.layer = layer;
			if (includeChildren)
			{
				foreach (Transform child in obj.transform)
				{
					SetLayer(child.gameObject, layer, true);
				}
			}
		}

		/// <summary>
		/// Battle models are lit flat: shadows, light probes and reflection probes are switched off
		/// on every renderer under obj.
		/// </summary>
		public static void DisableUnusedRendererProps(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			foreach (var renderer in obj.GetComponentsInChildren<Renderer>(true))
			{
				renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				renderer.receiveShadows = false;
				renderer.useLightProbes = false;
				renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			}
		}

		/// <summary>
		/// The canvas-local position under parent of a world point seen by worldCamera (the battle's
		/// main 3D camera when none is given).
		/// </summary>
		public static Vector2 WorldToCanvasPos(Vector3 worldPos, RectTransform parent, Camera canvasCamera, Camera worldCamera = null)
		{
			if (worldCamera == null)
			{
				worldCamera = Logic.BattleManager.GetMain3DCamera();
			}
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(worldCamera, worldPos);
			Vector2 localPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, canvasCamera, out localPos);
			return localPos;
		}

		/// <summary>
		/// Moves a UI part away from its place by offset, ready for SlideAnimation to bring it in.
		/// </summary>
		public static void InitialAnimation(RectTransform rt, Vector3 offset)
		{
			if (rt == null)
			{
				return;
			}
			GameObject obj = rt.gameObject;
			if (!slideHomePositions.ContainsKey(obj))
			{
				slideHomePositions.Add(obj, rt.localPosition);
			}
			rt.localPosition = slideHomePositions[obj] + offset;
		}

		/// <summary>
		/// Slides a part moved by InitialAnimation back to its place along axis ("x" or "y") after
		/// delay seconds.
		/// </summary>
		public static void SlideAnimation(GameObject obj, string axis, float delay, iTween.EaseType easeType)
		{
			Vector3 home;
			if (obj == null || !slideHomePositions.TryGetValue(obj, out home))
			{
				return;
			}
			slideHomePositions.Remove(obj);
			iTween.MoveTo(obj, iTween.Hash(
				axis, axis == "y" ? home.y : home.x,
				"islocal", true,
				"time", SlideAnimationTime,
				"delay", delay,
				"easetype", easeType));
		}

		/// <summary>
		/// Places an instantiated SpriteStudio effect under parent at position and returns its
		/// root.
		/// </summary>
		public static Script_SpriteStudio_Root CreateSSAnimationBattle(GameObject instance, GameObject parent, Vector3 position = default(Vector3))
		{
			instance.transform.SetParent(parent.transform, false);
			instance.transform.localPosition = position;
			var root = instance.GetComponent<Script_SpriteStudio_Root>();
			if (root == null)
			{
				root = instance.GetComponentInChildren<Script_SpriteStudio_Root>(true);
			}
			return root;
		}

		/// <summary>
		/// End of play: every part is hidden and the object is kept for the next play.
		/// </summary>
		public static bool PlayEndSSAnimationBattle(Script_SpriteStudio_Root root, GameObject obj)
		{
			root.HideSetForce(-1, true, true);
			return true;
		}

		/// <summary>
		/// End of play: the animation stops on its last frame and the object is kept.
		/// </summary>
		public static bool StopSSAnimationBattle(Script_SpriteStudio_Root root)
		{
			root.AnimationStop();
			return true;
		}
	}
}
