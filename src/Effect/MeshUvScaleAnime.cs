/*
 * Scales a mesh's UVs about an animated centre over normalized time, after a delay. Start shifts
 * the base UVs by offset and keeps them in uvs_temp as the fixed reference. Update maps each base
 * UV through the centre and scale curves for the current time. When time passes 1, the end mode
 * loops, stops, or removes the object, the same as for UV scrolling. OnEnable resets the timers
 * for reuse.
 */
using UnityEngine;

namespace Effect
{
	public class MeshUvScaleAnime : MonoBehaviour
	{
		public Vector2 offset = new Vector2(0.0f, 0.0f);
		public float startTime;
		public float animeTime = 1;
		public AnimationCurve centerX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve centerY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve scaleX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve scaleY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public bool sameScale;
		public enum Mode{ Loop, Stop, Kill };
		public Mode EndMode;
		private float ThisTime;
		private float GraphTime;
		private float sTime;
		private Vector2[] uvs_temp;
		private Vector2[] uvs;
		private Mesh mesh;
		private int tTemp;
		private bool stopFlg;
		private ReuseManager reuseManager;
		
		void Start () {
			
			reuseManager = gameObject.GetComponentInParent<ReuseManager>();
			if(reuseManager != null){
				switch(EndMode){
					case Mode.Kill:
					// Kill mode registers the object with a parent ReuseManager once, so it is
					// deactivated instead of destroyed.
					if(!reuseManager.reuseObjects.Contains(gameObject)){
						reuseManager.reuseObjects.Add(gameObject);
					}
					break;
				}
			}

			sTime = startTime;
			MeshModifiManager meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null){
				meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
			}
			mesh = meshModifiManager.mesh;
			uvs_temp = mesh.uv;
			uvs = mesh.uv;
			// The offset is baked into the base copy, so every later scale works on the shifted
			// coordinates.
			uvs_temp = System.Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => {
				return new Vector2(uv.x + offset.x, uv.y + offset.y);
			});
			uvs = System.Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => {
				return uv;
			});
			// Only the offset is applied at start; the curves first take effect once the delay has
			// run out.
			mesh.uv = uvs;

			if(sameScale){
				// AnimationCurve is a reference type, so both axes then share one curve object.
				scaleY = scaleX;
			}
		}

		void Update () {
			if(stopFlg){
				return;
			}
			if(sTime <= 0){
				ThisTime = ThisTime + Time.deltaTime;
				GraphTime = ThisTime / animeTime;
				if(GraphTime > 1){
					AnimeEndMode();
				}
				else{
					uvs = System.Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => {
						// Each coordinate becomes (u - c) * s + c. With the default curves at
						// GraphTime 0.5, c and s are both 0.5, so u = 1 maps to 0.75.
						return new Vector2((uv.x - centerX.Evaluate(GraphTime)) * scaleX.Evaluate(GraphTime) + centerX.Evaluate(GraphTime),
						(uv.y - centerY.Evaluate(GraphTime)) * scaleY.Evaluate(GraphTime) + centerY.Evaluate(GraphTime));
					});
					mesh.uv = uvs;
				}
			}
			else{
				sTime -= Time.deltaTime;
			}
		}

		void AnimeEndMode(){
			switch(EndMode){
				case Mode.Loop:
				// Resetting time restarts the curves; the UVs keep their last scaled values until
				// the next frame.
				ThisTime = 0;
				break;
				
				case Mode.Stop:
				stopFlg = true;
				break;
				
				case Mode.Kill:
				if(reuseManager != null){
					gameObject.SetActive(false);
				}
				else{
					Destroy(gameObject);
				}
				break;		
			}
		}

		/// <summary>
		/// Runs before Start on the first enable; on later enables it restarts a reused object's
		/// delay.
		/// </summary>
		void OnEnable(){
			sTime = startTime;
			ThisTime = 0;
			GraphTime = 0;
			stopFlg = false;
		}
	}
}
