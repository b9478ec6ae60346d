/*
 * Paints a four-corner colour gradient across a mesh's vertex colours, interpolated within the XY
 * bounds of the mesh.
 */
using UnityEngine;

namespace Effect
{
	public class MeshVertexColorQuad : MonoBehaviour
	{
		public Color color_LT = Color.white;
		public Color color_RT = Color.white;
		public Color color_LB = Color.white;
		public Color color_RB = Color.white;
		private Mesh mesh;
		
		private Color[] rgba;
		private Color[] oriRGB;
		private Color[] color = new Color[4];

		void Start(){
			color[1] = color_LT;
			color[3] = color_RT;
			color[2] = color_LB;
			color[0] = color_RB;
			
			MeshModifiManager meshModifiManager = gameObject.GetComponent<MeshModifiManager>();
			if(meshModifiManager == null){
				meshModifiManager = gameObject.AddComponent<MeshModifiManager>();
			}
			mesh = meshModifiManager.mesh;
			
			rgba = new Color[mesh.vertices.Length];
			oriRGB = new Color[mesh.vertices.Length];
			// The bounds are taken once, and each vertex is placed relative to them.
			var maxV = mesh.bounds.max;
			var minV = mesh.bounds.min;
			var sizeV = mesh.bounds.size;
			for(int a = 0; a < mesh.vertices.Length; a++){
				var vertex = mesh.vertices[a];
				// rateX is 1 at the minimum x (left) and 0 at the maximum, so left vertices take
				// the LT/LB colours.
				var rateX = (maxV.x - vertex.x) / sizeV.x;
				// rateY is 1 at the minimum y, so bottom vertices take the LB/RB colours; a
				// centred vertex gets a quarter of each corner.
				var rateY = (maxV.y - vertex.y) / sizeV.y;
				var rgb1 = color_LT * rateX + color_RT * (1.0f - rateX);
				var rgb2 = color_LB * rateX + color_RB * (1.0f - rateX);
				var rgb = rgb2 * rateY + rgb1 * (1.0f - rateY);
				rgba[a] = rgb;
				oriRGB[a] = rgb;
			}

			var meshAnimes = gameObject.GetComponents<MeshAnime>();
			foreach(MeshAnime meshAnime in meshAnimes){
				// A MeshAnime with a non-empty oriRGB takes this gradient as its base, and the
				// start colours are tinted by its gradient at time 0. If several qualify, the last
				// one sets the result.
				if(meshAnime.oriRGB.Length != 0){
					meshAnime.oriRGB = oriRGB;
					rgba = System.Array.ConvertAll<Color, Color>(oriRGB,col => {
						return col * meshAnime.gradientColor.Evaluate(0);
					});
				}
			}
			mesh.colors = rgba;
		}

	}
}
