using UnityEngine;

namespace Effect
{
	/// <summary>
	/// Animates the local position, rotation, scale and vertex colour of a mesh object by curves
	/// over AnimeTime seconds after a StartTime delay. Each channel is added to the value the
	/// object had at the start; when several MeshAnime share an object, MeshAnimeManager marks
	/// which one owns each channel (the *EnableFlg flags).
	/// </summary>
	public class MeshAnime : MonoBehaviour
	{
		public float StartTime;
		public float AnimeTime = 1;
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

		public enum Mode { Loop, Stop, Kill };
		public Mode endMode;

		[HideInInspector]
		public bool posEnableFlg;
		[HideInInspector]
		public bool rotEnableFlg;
		[HideInInspector]
		public bool scaleEnableFlg;
		[HideInInspector]
		public bool colorEnableFlg;
		[HideInInspector]
		public Color[] oriRGB = new Color[0];

		private Transform myTransform;
		private Vector3 posIni;
		private Vector3 rotIni;
		private Vector3 scaleIni;
		private Mesh mesh;
		private float thisTime;
		private float sTime;
		private bool stopFlg;
		private bool initialized;
		private ReuseManager reuseManager;

		void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;
			myTransform = transform;
			posIni = myTransform.localPosition;
			rotIni = myTransform.localEulerAngles;
			scaleIni = myTransform.localScale;
			reuseManager = gameObject.GetComponentInParent<ReuseManager>();
			if (color)
			{
				MeshModifiManager meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
				if (meshModifiManager == null)
				{
					meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
				}
				mesh = meshModifiManager.mesh;
				if (mesh != null && oriRGB.Length == 0)
				{
					oriRGB = mesh.colors.Length != 0 ? mesh.colors : System.Array.ConvertAll(mesh.vertices, v => Color.white);
				}
			}
		}

		void Update()
		{
			if (!animationFlg || stopFlg)
			{
				return;
			}
			if (sTime > 0)
			{
				sTime -= Time.deltaTime;
				return;
			}
			thisTime += Time.deltaTime;
			// animeTime of zero gives infinity, which ends the animation at once.
			float graphTime = thisTime / AnimeTime;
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
			if (pos)
			{
				myTransform.localPosition = posIni + new Vector3(posX.Evaluate(t), posY.Evaluate(t), posZ.Evaluate(t));
			}
			if (rot)
			{
				myTransform.localEulerAngles = rotIni + new Vector3(rotX.Evaluate(t), rotY.Evaluate(t), rotZ.Evaluate(t));
			}
			if (scale)
			{
				myTransform.localScale = Vector3.Scale(scaleIni, new Vector3(scaleX.Evaluate(t), scaleY.Evaluate(t), scaleZ.Evaluate(t)));
			}
			if (color && mesh != null)
			{
				var tint = gradientColor.Evaluate(t);
				mesh.colors = System.Array.ConvertAll(oriRGB, col => col * tint);
			}
		}

		private void AnimeEndMode()
		{
			switch (endMode)
			{
				case Mode.Loop:
					thisTime = 0;
					break;
				case Mode.Stop:
					stopFlg = true;
					break;
				case Mode.Kill:
					if (reuseManager != null)
					{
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
		/// Back to the values at the start, and the clock restarted with the delay.
		/// </summary>
		public void ResetStatus()
		{
			Initialize();
			sTime = StartTime;
			thisTime = 0;
			stopFlg = false;
			Apply(0);
		}

		void OnEnable()
		{
			sTime = StartTime;
			thisTime = 0;
			stopFlg = false;
		}
	}
}
