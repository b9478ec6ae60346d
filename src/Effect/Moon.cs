/*
 * Drives the "_Angle" float of a private material copy from zero time through a curve scaled by
 * maxAngle, beginning after startTime and lasting animeTime. The copy keeps the shared material
 * unchanged, and the component destroys the copy with itself.
 */
using UnityEngine;

namespace Effect
{
	public class Moon : MonoBehaviour {

		public Material material;
		public float startTime;
		public float animeTime = 1f;
		public float maxAngle = 360.0f;
		public AnimationCurve angleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		private MeshRenderer meshRenderer;
		private Material newMaterial;
		private float thisTime;
		private float graphTime;
		private bool endFlg;
		
		void Start () {
		
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			// Without a renderer or a source material there is nothing to drive, so the component
			// switches itself off.
			if(meshRenderer == null){
				enabled = false;
				return;
			}
			if(material == null){
				enabled = false;
				return;
			}
			
			newMaterial = (Material)Instantiate(material);
			meshRenderer.sharedMaterial = newMaterial;
			newMaterial.SetFloat("_Angle", maxAngle * angleCurve.Evaluate(0));

		}

		void Update () {

			if(endFlg){
				return;
			}
			thisTime += Time.deltaTime;
			
			if(thisTime > startTime){
				// For example, with startTime 1, animeTime 2 and 2 seconds elapsed, graphTime is
				// 0.5; with the default curve the angle is 180.
				graphTime = (thisTime - startTime) / (animeTime);
				if(graphTime >= 1){
					// Clamping to 1 makes the last frame land exactly on the curve's end value
					// before updates stop.
					graphTime = 1;
					endFlg = true;
				}
				newMaterial.SetFloat("_Angle", maxAngle * angleCurve.Evaluate(graphTime));
			}

		}

		/// <summary>
		/// OnEnable runs before Start, so the first enable builds the material copy itself; if
		/// setup fails it returns and leaves the timers alone.
		/// </summary>
		void OnEnable () {
			if(newMaterial == null){
				Start();
				if(newMaterial == null){
					return;
				}
			}
			thisTime = 0;
			graphTime = 0;
			endFlg = false;
			newMaterial.SetFloat("_Angle", maxAngle * angleCurve.Evaluate(graphTime));
		}

		void OnDestroy(){
			if(newMaterial != null){
				Destroy(newMaterial);
				newMaterial = null;
			}
		}
		
	}
}
