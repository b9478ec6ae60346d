/*
 * Fades the material color and "_Strength" value of the obj target from their starting values to
 * newColor and newStrength over animeTime seconds. The fade begins startTime seconds after the
 * first Update and is shaped by crossFade. Start takes the renderer's own material instance and
 * records the original values. Update adds up elapsed time, interpolates inside the window, then
 * sets the final color and stops. After SetRainbow(true), "_Rainbow" is also raised near the end
 * of the window, and OnDestroy destroys the material instance.
 */
using UnityEngine;

namespace App
{
	namespace View
	{
		namespace Direction
		{
			public class GashaDifferentSpacesColor : MonoBehaviour
			{
				public GameObject obj;
				public Color newColor;
				public float newStrength;
				public float startTime;
				public float animeTime = 1.0f;
				public AnimationCurve crossFade = new AnimationCurve (new Keyframe (0, 1), new Keyframe (1, 1));

				[Range (0f, 1f), SerializeField]
				public float rainbowStartRatioInAnimeTime = 0.8f; // 0~1
				[Range (0f, 1f), SerializeField]
				public float rainbowAnimeTime = 0.2f; // 0~1(animeTimeで割った時間)
				public AnimationCurve rainbowCrossFade = new AnimationCurve (new Keyframe (0, 1), new Keyframe (1, 1));

				private MeshRenderer meshRenderer;
				private Material material;
				private Color oriColor;
				private float oriStrength;

				private float thisTime;
				private bool endFlg = false;

				private bool isRainbow = false;
				public void SetRainbow (bool isEnable)
				{
					isRainbow = isEnable;
				}

				// Use this for initialization
				void Start ()
				{
					meshRenderer = obj.GetComponent<MeshRenderer> ();
					material = meshRenderer.material;
					oriColor = material.GetColor ("_Color");
					oriStrength = material.GetFloat ("_Strength");
				}
			
				// Update is called once per frame
				void Update ()
				{
					if (endFlg) {
						return;
					}
					thisTime += Time.deltaTime;
					float subTime = thisTime - startTime;
					// On the closing frame only the color is set; "_Strength" and "_Rainbow" keep
					// the last interpolated values.
					if (thisTime >= animeTime + startTime) {
						material.SetColor ("_Color", newColor);
						endFlg = true;
					} else if (thisTime >= startTime) {
						// With animeTime 2 and subTime 0.5, time is 0.25. The default curve
						// evaluates to 1 everywhere, so it jumps straight to the new values.
						float time = subTime / animeTime;
						Color lerp = Color.Lerp (oriColor, newColor, crossFade.Evaluate (time));
						float lerpStrength = Mathf.Lerp (oriStrength, newStrength, crossFade.Evaluate (time));
						material.SetColor ("_Color", lerp);
						material.SetFloat ("_Strength", lerpStrength);

						if (isRainbow && time >= rainbowStartRatioInAnimeTime) {
							float rainbowTime = (time - rainbowStartRatioInAnimeTime) / rainbowAnimeTime;
							float rainbowLerpValue = Mathf.Lerp (0.0f, 1.0f, rainbowCrossFade.Evaluate (rainbowTime));
							material.SetFloat ("_Rainbow", rainbowLerpValue);
						}
					}
				}

				void OnDestroy ()
				{
					if (material != null) {
						Destroy (material);
					}
				}
			}
		}
	}
}
