/*
 * Each frame, after a countdown of startTime seconds, elapsed time is divided by animeTime to give
 * a curve time from 0 to 1, and Apply sets the transform and vertex colours from the curves at
 * that time. A channel with its flag set is placed absolutely from MeshAnimeManager's start
 * values; without the flag, only the change since the last frame is added. When the time passes 1,
 * the end mode loops, stops or ends the object. OnEnable calls ResetStatus, so each activation
 * starts the delay over.
 */
using UnityEngine;

namespace Effect
{
	/// <summary>
	/// Animates a mesh object's local position, rotation, scale and vertex colours by curves over
	/// AnimeTime seconds after a StartTime delay. Several can sit on one object: MeshAnimeManager
	/// marks the first that animates a channel (the *EnableFlg) and it sets that channel from the
	/// start values; the others add their curves on top.
	/// </summary>
	public class MeshAnime : MonoBehaviour
	{
		public float startTime;
		public float animeTime = 1;
		public enum Mode{ Loop, Stop, Kill };
		public Mode endMode;
		/// <summary>Off: the object keeps its start state.</summary>
		public bool animationFlg = true;

		public bool pos;
		public AnimationCurve posX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public AnimationCurve posY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public AnimationCurve posZ = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public bool rot;
		public AnimationCurve rotX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public AnimationCurve rotY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public AnimationCurve rotZ = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		public bool scale;
		public AnimationCurve scaleX = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		public AnimationCurve scaleY = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		public AnimationCurve scaleZ = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		public bool color;
		public Gradient gradientColor = new Gradient();

		[HideInInspector]
		public bool posEnableFlg;
		[HideInInspector]
		public bool rotEnableFlg;
		[HideInInspector]
		public bool scaleEnableFlg;
		[HideInInspector]
		public bool colorEnableFlg;
		/// <summary>the vertex colours the gradient tints</summary>
		[HideInInspector]
		public Color[] oriRGB = new Color[0];

		private float sTime;
		private float thisTime;
		private bool stopFlg;
		private Mesh mesh;
		private MeshAnimeManager manager;
		private ReuseManager reuseManager;
		private Vector3 lastPos;
		private Vector3 lastRot;
		private Vector3 lastScale = Vector3.one;

		public float StartTime
		{
			get { return startTime; }
			// Setting through the property also restarts the running countdown; writing the
			// startTime field directly takes effect only at the next ResetStatus.
			set { startTime = value; sTime = value; }
		}

		public float AnimeTime
		{
			get { return animeTime; }
			set { animeTime = value; }
		}

		void Awake()
		{
			manager = gameObject.GetComponent<MeshAnimeManager>();
			if (manager == null)
			{
				manager = gameObject.AddComponent<MeshAnimeManager>();
			}
		}

		void Start()
		{
			reuseManager = gameObject.GetComponentInParent<ReuseManager>();
			// Kill-mode objects under a ReuseManager are registered once, with duplicates skipped,
			// so at their end they are deactivated for reuse instead of destroyed.
			if (reuseManager != null && endMode == Mode.Kill && !reuseManager.reuseObjects.Contains(gameObject))
			{
				reuseManager.reuseObjects.Add(gameObject);
			}
			if (color)
			{
				MeshModifiManager meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
				if (meshModifiManager == null)
				{
					meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
				}
				mesh = meshModifiManager.mesh;
				if (oriRGB.Length == 0 && mesh != null)
				{
					// oriRGB is filled only while it is empty, so colours already set are kept. A
					// mesh without colours gets white for each vertex, so the gradient tints from
					// white.
					oriRGB = mesh.colors.Length != 0 ? mesh.colors : System.Array.ConvertAll(mesh.vertices, v => Color.white);
				}
			}
			ResetStatus();
		}

		void Update()
		{
			if (stopFlg || !animationFlg)
			{
				return;
			}
			// The frame on which the countdown crosses zero still returns, so the curves start
			// advancing on the next frame.
			if (sTime > 0)
			{
				sTime -= Time.deltaTime;
				return;
			}
			thisTime += Time.deltaTime;
			// animeTime of zero gives infinity, which ends at once.
			float graphTime = thisTime / animeTime;
			// The last frame applies exactly 1, so the curves end on their final keys. With
			// animeTime 2 and thisTime 2.1, graphTime is 1.05, which is clamped to Apply(1).
			if (graphTime > 1)
			{
				Apply(1);
				AnimeEndMode();
				return;
			}
			Apply(graphTime);
		}

		private void Apply(float t)
		{
			Transform tr = transform;
			if (pos)
			{
				var value = new Vector3(posX.Evaluate(t), posY.Evaluate(t), posZ.Evaluate(t));
				// Without the flag, only the change since the last frame is added. With lastPos.x
				// at 1 and a new x of 3, x moves by 2, so other MeshAnimes' offsets stay in place.
				tr.localPosition = posEnableFlg ? manager.posIni + value : tr.localPosition + value - lastPos;
				lastPos = value;
			}
			if (rot)
			{
				var value = new Vector3(rotX.Evaluate(t), rotY.Evaluate(t), rotZ.Evaluate(t));
				tr.localEulerAngles = rotEnableFlg ? manager.rotIni + value : tr.localEulerAngles + value - lastRot;
				lastRot = value;
			}
			if (scale)
			{
				var value = new Vector3(scaleX.Evaluate(t), scaleY.Evaluate(t), scaleZ.Evaluate(t));
				if (scaleEnableFlg)
				{
					tr.localScale = Vector3.Scale(manager.scaleIni, value);
				}
				else
				{
					var current = tr.localScale;
					// The last factor is divided out and the new one multiplied in. With current
					// 4, last 2 and value 3, the axis becomes 6. A last factor of 0 cannot be
					// divided, so the value replaces that axis.
					tr.localScale = new Vector3(
						lastScale.x != 0 ? current.x / lastScale.x * value.x : value.x,
						lastScale.y != 0 ? current.y / lastScale.y * value.y : value.y,
						lastScale.z != 0 ? current.z / lastScale.z * value.z : value.z);
				}
				lastScale = value;
			}
			if (color && colorEnableFlg && mesh != null)
			{
				var tint = gradientColor.Evaluate(t);
				// Each frame the tint multiplies the stored base colours, not the mesh's current
				// ones, so tints never build up.
				mesh.colors = System.Array.ConvertAll(oriRGB, c => c * tint);
			}
		}

		void AnimeEndMode()
		{
			switch (endMode)
			{
				case Mode.Loop:
					// sTime is already at or below zero here, so the delay only comes before the
					// first cycle.
					thisTime = 0;
					break;
				case Mode.Stop:
					stopFlg = true;
					break;
				case Mode.Kill:
					if (reuseManager != null)
					{
						// The object is deactivated, not destroyed; when reused, OnEnable resets
						// it.
						gameObject.SetActive(false);
					}
					else
					{
						Destroy(gameObject);
					}
					break;
			}
		}

		/// <summary>
		/// Back to the start: the delay runs again and the curves' first values are shown.
		/// </summary>
		public void ResetStatus()
		{
			sTime = startTime;
			thisTime = 0;
			stopFlg = false;
			lastPos = Vector3.zero;
			lastRot = Vector3.zero;
			lastScale = Vector3.one;
			// Before Apply(0), the last values are reset to zero (scale to one). Additive channels
			// therefore take the curves' first values as a fresh change.
			if (manager != null && manager.startFlg)
			{
				Apply(0);
			}
		}

		void OnEnable()
		{
			ResetStatus();
		}
	}
}
