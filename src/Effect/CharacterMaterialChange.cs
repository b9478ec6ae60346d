/*
 * Replaces the materials on a character's renderers with new materials built on the configured
 * shader, and animates them through MaterialAnime components added to this object. The character
 * is the CharacterEffectLocation found at or above the Constraint's targetObj. ChangeMaterial runs
 * from Start, OnEnable and Update, but changeFlg stops it once it has succeeded, until OnDisable
 * clears the flag. OnDisable saves the current materials and puts back the originals. Re-enabling
 * on the same character then reapplies the saved materials without rebuilding them.
 */
using System.Collections.Generic;
using App.View;
using UnityEngine;

namespace Effect
{
	public class CharacterMaterialChange : MonoBehaviour
	{
		public MaterialAnime.Mode EndMode;
		public float startTime;
		public float animeTime = 1f;
		public Shader shader;
		public Texture2D maskTex;
		/// <summary>
		/// The same array reference is passed to every MaterialAnime this component creates, so
		/// editing an element affects all of them.
		/// </summary>
		public MaterialAnimeproperty[] materialAnimeproperties = new MaterialAnimeproperty[1];

		Constraint constraint;
		CharacterEffectLocation characterEffectLocation;
		CharacterEffectLocation characterEffectLocationTemp;
		MeshRenderer[] meshRenderers;
		SkinnedMeshRenderer[] skinnedMeshRenderers;
		/// <summary>
		/// The "ori" lists hold each renderer's material from before the swap, with the same
		/// indexes as the renderer arrays.
		/// </summary>
		List<Material> oriMeshRendererMaterials = new List<Material>();
		List<Material> oriSkinnedMeshRendererMaterial = new List<Material>();
		/// <summary>
		/// These two lists are filled only in OnDisable, with the materials then on the renderers,
		/// and are reapplied on re-enable.
		/// </summary>
		List<Material> meshRendererMaterials = new List<Material>();
		List<Material> skinnedMeshRendererMaterial = new List<Material>();
		List<MaterialAnime> materialAnimes = new List<MaterialAnime>();

		private bool changeFlg;

		private void Start ()
		{
			ChangeMaterial ();
		}

		private void Update ()
		{
			// Keeps retrying until a Constraint with a target and a CharacterEffectLocation exist;
			// after success it returns at once.
			ChangeMaterial ();
		}

		private void ChangeMaterial ()
		{
			if (changeFlg) {
				return;
			}

			constraint = gameObject.GetComponent<Constraint> ();

			if (constraint == null) {
				return;
			}

			if (constraint.targetObj == null) {
				return;
			}

			// GetComponentInParent checks the target itself first, then its ancestors.
			characterEffectLocationTemp = constraint.targetObj.GetComponentInParent<CharacterEffectLocation> ();

			if (characterEffectLocationTemp == null) {
				return;
			}

			// For the same character as last time, the materials saved by OnDisable are reused;
			// null entries, recorded for renderers that were gone, are skipped.
			if (characterEffectLocation == characterEffectLocationTemp) {
				if (meshRenderers != null) {
					for (int i = 0; i < meshRenderers.Length; i++) {
						if (meshRendererMaterials [i] != null) {
							meshRenderers [i].sharedMaterial = meshRendererMaterials [i];
						}
					}
				}
				if (skinnedMeshRenderers != null) {
					for (int i = 0; i < skinnedMeshRenderers.Length; i++) {
						if (skinnedMeshRendererMaterial [i] != null) {
							skinnedMeshRenderers [i].sharedMaterial = skinnedMeshRendererMaterial [i];
						}
					}
				}
			} else {
				// For a new character, the earlier MaterialAnime components are destroyed and
				// everything is rebuilt from its current renderers.
				characterEffectLocation = characterEffectLocationTemp;

				meshRenderers = characterEffectLocation.GetComponentsInChildren<MeshRenderer> ();
				skinnedMeshRenderers = characterEffectLocation.GetComponentsInChildren<SkinnedMeshRenderer> ();

				foreach (var item in materialAnimes) {
					Debug.Log (item);
					Destroy (item);
				}

				materialAnimes.Clear ();
				oriMeshRendererMaterials.Clear ();
				oriSkinnedMeshRendererMaterial.Clear ();
				meshRendererMaterials.Clear ();

				if (meshRenderers != null) {
					for (int i = 0; i < meshRenderers.Length; i++) {
						// Read before anything is changed, so this is the original material that
						// OnDisable later restores.
						Material material = meshRenderers [i].sharedMaterial;
						oriMeshRendererMaterials.Add (material);
						// The new MaterialAnime's own Start later assigns a copy of this material
						// to the renderer.
						MaterialAnimeCreate (MaterialCreate (material), meshRenderers [i].gameObject);

					}
				}

				if (skinnedMeshRenderers != null) {
					for (int i = 0; i < skinnedMeshRenderers.Length; i++) {
						Material material = skinnedMeshRenderers [i].sharedMaterial;
						oriSkinnedMeshRendererMaterial.Add (material);
						MaterialAnimeCreate (MaterialCreate (material), skinnedMeshRenderers [i].gameObject);
					}
				}
			}

			changeFlg = true;
		}

		private Material MaterialCreate (Material material)
		{
			// These values are read from the source material before the variable is overwritten
			// with the new one, so the order matters.
			Texture2D tex = material.GetTexture ("_Color_Texture") as Texture2D;
			float outLine = material.GetFloat ("_OutLine");
			Color outLineColor = material.GetColor ("_OutLine_Color");
			Color color = material.GetColor ("_Color");

			material = new Material (shader);
			material.SetTexture ("_Color_Texture", tex);
			material.SetFloat ("_OutLine", outLine);
			material.SetColor ("_OutLine_Color", outLineColor);
			material.SetColor ("_Color", color);
            material.SetFloat("_Height", -1.0f);
			material.SetTexture ("_MaskTex", maskTex);
			return material;
		}

		private void MaterialAnimeCreate (Material material, GameObject go)
		{
			// Components go on this GameObject, not the renderer's; targetObjects tells each one
			// which renderer to drive.
			MaterialAnime item = gameObject.AddComponent<MaterialAnime> ();
			item.EndMode = EndMode;
			item.startTime = startTime;
			item.animeTime = animeTime;
			item.targetObjects = new GameObject[ 1 ];
			item.targetObjects [ 0 ] = go;
			item.materialAnimeproperties = materialAnimeproperties;
			item.material = material;
			materialAnimes.Add (item);
		}

		private void OnEnable ()
		{
			ChangeMaterial ();
		}

		/// <summary>
		/// The current materials are captured before the originals are restored. A null is added
		/// for each missing renderer to keep the indexes aligned.
		/// </summary>
		private void OnDisable ()
		{
			if (meshRenderers != null) {
				meshRendererMaterials.Clear ();
				for (int i = 0; i < meshRenderers.Length; i++) {
					if (meshRenderers [i] == null) {
						meshRendererMaterials.Add (null);
						continue;
					}
					meshRendererMaterials.Add (meshRenderers [i].sharedMaterial);
					if (oriMeshRendererMaterials [i] != null) {
						meshRenderers [i].sharedMaterial = oriMeshRendererMaterials [i];
					}
				}
			}

			if (skinnedMeshRenderers != null) {
				skinnedMeshRendererMaterial.Clear ();
				for (int i = 0; i < skinnedMeshRenderers.Length; i++) {
					if (skinnedMeshRenderers [i] == null) {
						skinnedMeshRendererMaterial.Add (null);
						continue;
					}
					skinnedMeshRendererMaterial.Add (skinnedMeshRenderers [i].sharedMaterial);
					if (oriSkinnedMeshRendererMaterial [i] != null) {
						skinnedMeshRenderers [i].sharedMaterial = oriSkinnedMeshRendererMaterial [i];
					}
				}
			}

			// Clearing the flag lets the next OnEnable or Update run ChangeMaterial again.
			changeFlg = false;
		}
	}
}
