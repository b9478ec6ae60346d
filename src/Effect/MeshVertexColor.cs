using UnityEngine;

namespace Effect
{
	/// <summary>
	/// Tints every vertex of the mesh with one colour, the single-colour form of
	/// MeshVertexColorQuad. A MeshAnime on the object takes these colours as its base.
	/// </summary>
	public class MeshVertexColor : MonoBehaviour
	{
		public Color color = Color.white;
		private Mesh mesh;

		void Start(){
			MeshModifiManager meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null){
				meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
			}
			mesh = meshModifiManager.mesh;

			var rgba = new Color[mesh.vertices.Length];
			for(int a = 0; a < rgba.Length; a++){
				rgba[a] = color;
			}

			var meshAnimes = gameObject.GetComponents<MeshAnime>();
			foreach(MeshAnime meshAnime in meshAnimes){
				if(meshAnime.oriRGB.Length != 0){
					meshAnime.oriRGB = (Color[])rgba.Clone();
				}
			}
			mesh.colors = rgba;
		}
	}
}
