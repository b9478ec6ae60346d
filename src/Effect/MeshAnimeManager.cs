/*
 * Records the local transform and vertex colours that the MeshAnime components on this object
 * animate, and writes them back when the object is disabled. Awake merges the pos, rot, scale and
 * colour requests of every MeshAnime into four flags. The first component that asks for each
 * channel is marked as its owner through the matching EnableFlg. Colour work uses the working mesh
 * copy held by MeshModifiManager, which is added if missing. If startFlg is already set when Awake
 * runs, the stored values are reapplied instead of recorded again.
 */
using UnityEngine;

namespace Effect
{
	public class MeshAnimeManager : MonoBehaviour
	{
		private MeshModifiManager meshModifiManager;
		public Mesh oriMesh;
		public Mesh mesh;
		private bool pos;
		private bool rot;
		private bool scale;
		private bool color;
		
		public Transform myTransform;
		[HideInInspector]
		public Vector3 posIni;
		[HideInInspector]
		public Vector3 rotIni;
		[HideInInspector]
		public Vector3 scaleIni;
		[HideInInspector]
		public Color[] rgbIni;
		private MeshAnime[] meshAnimes;
		[HideInInspector]
		public bool startFlg;

		void Awake(){
			meshAnimes = gameObject.GetComponents<MeshAnime>();
			// Once a flag turns true it stays true, so later components requesting the same
			// channel do not get its EnableFlg.
			foreach(MeshAnime meshAnime in meshAnimes){
				if(!pos){
					pos = meshAnime.pos;
					if(pos){
						meshAnime.posEnableFlg = true;
					}
				}
				if(!rot){
					rot = meshAnime.rot;
					if(rot){
						meshAnime.rotEnableFlg = true;
					}
				}
				if(!scale){
					scale = meshAnime.scale;
					if(scale){
						meshAnime.scaleEnableFlg = true;
					}
				}
				if(!color){
					color = meshAnime.color;
					if(color){
						meshAnime.colorEnableFlg = true;
					}
				}
				rot = meshAnime.rot ? true : rot;
				scale = meshAnime.scale ? true : scale;
				color = meshAnime.color ? true : color;
			}
			myTransform = transform;
			// The stored initial values are public and serialized, so they can already be filled
			// in here; restoring them avoids capturing a transform that was already animated.
			if(startFlg){
				if(color){
					GetMesh();
				}
				ResetStatus();
				return;
			}
			if(pos){
				posIni = myTransform.localPosition;
			}
			if(rot){
				rotIni = myTransform.localEulerAngles;
			}
			if(scale){
				scaleIni = myTransform.localScale;
			}
			if(color){
				GetMesh();
				// One colour per vertex of the untouched original mesh, so a reset restores every
				// vertex.
				rgbIni = new Color[oriMesh.vertices.Length];
				// A mesh with no vertex colours gets plain white, the neutral value when
				// multiplied.
				if(oriMesh.colors.Length == 0){
					rgbIni = System.Array.ConvertAll<Color, Color>(rgbIni, col => {
						return Color.white;
					});
				}
				else{
					rgbIni = System.Array.ConvertAll<Color, Color>(oriMesh.colors, col => {
						return col;
					});
				}
			}
			startFlg = true;

		}

		/// <summary>
		/// Reads both meshes from MeshModifiManager: oriMesh is the source and mesh is the
		/// per-object copy that gets written.
		/// </summary>
		private void GetMesh(){
			meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null){
				meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
			}
			oriMesh = meshModifiManager.oriMesh;
			mesh = meshModifiManager.mesh;
		}

		private void ResetStatus(){
			if(pos){
				myTransform.localPosition = posIni;
			}
			if(rot){
				myTransform.localEulerAngles = rotIni;
			}
			if(scale){
				myTransform.localScale = scaleIni;
			}
			if(color){
				// Writes to the working copy, never to the shared original.
				mesh.colors = rgbIni;
			}
		}

		/// <summary>
		/// The guard skips the reset until Awake has captured values; otherwise zeros would be
		/// written over the transform.
		/// </summary>
		void OnDisable(){
			if(startFlg){
				ResetStatus();
			}
		}
	}
}
