/*
 * Gives this renderer its own material copy whose render queue is the shader's queue plus depth;
 * for example, 3000 plus 2 gives 3002. The copy is destroyed with the component.
 */
using UnityEngine;

namespace Effect
{
	public class RenderQueue : MonoBehaviour
	{
		public int depth;
		private Material material;
		private Material material_temp;
		private MeshRenderer mr;
		
		void Start(){
			mr = GetComponent<MeshRenderer>();
			if(mr == null){
				// Without a MeshRenderer the component removes itself, and its OnDestroy still
				// runs.
				Destroy(this);
				return;
			}
			material = mr.sharedMaterial;
			material_temp = (Material)Instantiate(material);
			material_temp.renderQueue = material_temp.shader.renderQueue + depth;
			mr.sharedMaterial = material_temp;
		}

		void OnDestroy(){
			Destroy(material_temp);
			material_temp = null;
		}
	}
}
