/*
 * Puts a copy of material on each target's mesh or skinned renderer and animates the copy's
 * properties from curves or gradients. Update waits startTime, then maps elapsed time to graphTime
 * = (thisTime − startTime) / animeTime. For example, with startTime 0.5, animeTime 2 and thisTime
 * 1.5, graphTime is 0.5. Beyond 1, EndMode either wraps or clamps the value.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Effect
{
    public class MaterialAnime : MonoBehaviour
	{
		public enum Mode
		{
			None = 0,
			Loop = 1
		}

		public Mode EndMode;
		public float startTime;
		public float animeTime = 1f;
		public Material material;
		[FormerlySerializedAs("gameObject")]
		public GameObject[] targetObjects;
		public MaterialAnimeproperty[] materialAnimeproperties = new MaterialAnimeproperty[1];

		private Material material_temp;
		private float thisTime;
		private float graphTime;
		private float delayTime;



		private void Start ()
		{
			if (material == null) {
				// With no source material there is nothing to animate, so Update is switched off.
				enabled = false;
				return;
            }
			delayTime = startTime;

			// Animating a copy leaves the source material untouched; OnDestroy destroys the copy.
			material_temp = Instantiate (material);
			foreach (var targetObject in targetObjects) {
				if (targetObject == null) {
					continue;
				}
				MeshRenderer meshRenderer = targetObject.GetComponent<MeshRenderer> ();
				SkinnedMeshRenderer skinnedMeshRenderer = targetObject.GetComponent<SkinnedMeshRenderer> ();
				if (meshRenderer != null) {
					meshRenderer.sharedMaterial = material_temp;
				}
				if (skinnedMeshRenderer != null) {
					skinnedMeshRenderer.sharedMaterial = material_temp;
				}
			}
			UpdateMaterial ();
		}

		private void Update ()
		{
			thisTime += Time.deltaTime;
			
			if (thisTime < delayTime) {
				return;
			}

			graphTime = (thisTime - delayTime) / animeTime;

			if (1f < graphTime) {
				AnimeEndMode ();
				
			}



			UpdateMaterial (graphTime);
		}

		private void UpdateMaterial (float gTime = 0f)
		{
			foreach (var item in materialAnimeproperties) {

				switch (item.PropertyType) {
				case MaterialAnimeproperty.Mode.Float:
					// A Float property is the curve's value scaled by maxVal.
					material_temp.SetFloat (item.propertieName, item.curve.Evaluate (gTime) * item.maxVal);
					break;
				case MaterialAnimeproperty.Mode.Color:
					material_temp.SetColor (item.propertieName, item.color.Evaluate (gTime));
					break;
				default:
					break;
				}
			}
		}

		private void AnimeEndMode ()
		{
			switch (EndMode) {
			case Mode.Loop:
				// Loop restarts the timer with no delay and wraps graphTime, so 1.2 becomes 0.2
				// for this frame.
				thisTime = 0f;
				delayTime = 0f;
				graphTime--;
				break;
			case Mode.None:
				// None holds graphTime at 1, so the end values are set every frame from then on.
				graphTime = 1;
				break;
			default:
				break;
			}
		}

		private void OnEnable ()
		{
			thisTime = 0f;
			graphTime = 0f;
			delayTime = startTime;
			// Before the first Start, material_temp is null and there is nothing to reset.
			if (material_temp != null) {
				UpdateMaterial ();
			}
		}

		private void OnDestroy ()
		{
			if (material_temp != null) {
				Destroy (material_temp);
				material_temp = null;
			}
		}
	}
}
