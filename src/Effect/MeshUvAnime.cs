/*
 * Scrolls a mesh's UVs by offsets read from two curves over normalized time, starting after a
 * delay. Start gets the per-object mesh copy, stores its base UVs and applies the offset for time
 * 0. Update recomputes every UV from the stored base each frame, so offsets never accumulate. When
 * time passes 1, the end mode loops, freezes, or removes the object.
 */
using UnityEngine;

namespace Effect
{
	public class MeshUvAnime : MonoBehaviour
	{
		public float startTime;
		public float animeTime = 1;
		public AnimationCurve moveX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve moveY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public enum Mode{ Loop, Stop, Kill };
		public Mode endMode;
		private float thisTime;
		private float graphTime;
		private float sTime;
		private Vector2[] uvs_temp;
		private Vector2[] uvs;
		private Mesh mesh;
		private int tTemp;
		private bool stopFlg;
		private ReuseManager reuseManager;
		
		void Start () {
			
			// In Kill mode the object is registered with a parent ReuseManager, at most once, so
			// it can be deactivated and reused instead of destroyed.
			reuseManager = gameObject.GetComponentInParent<ReuseManager>();
			if(reuseManager != null){
				switch(endMode){
					case Mode.Kill:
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
			uvs = System.Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => {
				return uv + new Vector2(moveX.Evaluate(0), moveY.Evaluate(0));
			});

			mesh.uv = uvs;
		}

		void Update () {
			if(stopFlg){
				return;
			}
			if(sTime <= 0){
				thisTime = thisTime + Time.deltaTime;
				// For example, with animeTime 2 and one second elapsed, graphTime is 0.5 and each
				// UV moves by (moveX(0.5), moveY(0.5)).
				graphTime = thisTime / animeTime;
				if(graphTime > 1){
					AnimeEndMode();
				}
				else{
					uvs = System.Array.ConvertAll<Vector2, Vector2>(uvs_temp, uv => {
						return uv + new Vector2(moveX.Evaluate(graphTime), moveY.Evaluate(graphTime));
					});
					mesh.uv = uvs;
				}
			}
			else{
				sTime -= Time.deltaTime;
			}
		}

		void AnimeEndMode(){
			switch(endMode){
				case Mode.Loop:
				// On the wrapping frame the UVs keep their last values; the next frame starts
				// again from time 0.
				thisTime = 0;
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
		/// Unity calls OnEnable before Start, so on the first enable Start sets sTime again;
		/// re-enabling a pooled object restarts the delay and the animation.
		/// </summary>
		void OnEnable(){
			sTime = startTime;
			thisTime = 0;
			graphTime = 0;
			stopFlg = false;
		}
	}
}
