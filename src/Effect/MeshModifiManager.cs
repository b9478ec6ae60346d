/*
 * Gives the object its own editable mesh so that colour and UV effects do not change the shared
 * asset. Awake takes the mesh from the MeshFilter, or else from the SkinnedMeshRenderer. A mesh
 * whose name already starts with "EffectInstantiateMesh" is treated as a copy and reused. Any
 * other mesh is cloned, and the clone is recorded for destruction. Other effect components read
 * the copy from the mesh field.
 */
using UnityEngine;
using Effect;

namespace Effect
{
	public class MeshModifiManager : MonoBehaviour
	{
		public Mesh oriMesh;
		public Mesh mesh;
		public MeshFilter meshFilter;
		public SkinnedMeshRenderer skinnedMeshRenderer;
		private bool meshDestroy;
		
		void Awake(){

			MeshInitialize();

		}

		private void MeshInitialize(){

			meshFilter = gameObject.GetComponent<MeshFilter>();
			if(meshFilter != null){
				// A preset original is put back on the renderer first, so the copy is always made
				// from the source asset.
				if(oriMesh != null){
					meshFilter.sharedMesh = oriMesh;
				}
				// IndexOf returning 0 means the name starts with the prefix, marking a copy made
				// earlier.
				if(meshFilter.sharedMesh.name.IndexOf("EffectInstantiateMesh") == 0){
					mesh = meshFilter.sharedMesh;
				}
				else{
					oriMesh = meshFilter.sharedMesh;
					mesh = (Mesh)Instantiate(meshFilter.sharedMesh);
					mesh.name = "EffectInstantiateMesh" + Random.value + mesh.name;
					meshDestroy = true;
				}
				meshFilter.sharedMesh = mesh;
			}
			else{
				skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
				if(skinnedMeshRenderer == null){
					// With neither renderer the method returns before MarkDynamic, and mesh stays
					// unset.
					return;
				}
				if(oriMesh != null){
					skinnedMeshRenderer.sharedMesh = oriMesh;
				}
				if(skinnedMeshRenderer.sharedMesh.name.IndexOf("EffectInstantiateMesh") == 0){
					mesh = skinnedMeshRenderer.sharedMesh;
				}
				else{
					oriMesh = skinnedMeshRenderer.sharedMesh;
					mesh = (Mesh)Instantiate(skinnedMeshRenderer.sharedMesh);
					mesh.name = "EffectInstantiateMesh" + mesh.name;
					meshDestroy = true;
				}
				skinnedMeshRenderer.sharedMesh = mesh;
			}
			// Hints to Unity that this mesh will be rewritten often.
			mesh.MarkDynamic();

		}

		void OnDestroy(){
			// Only a clone made here is destroyed; a reused copy is left alone.
			if(mesh != null && meshDestroy){
				Destroy(mesh);
				mesh = null;
			}
		}
	}
}
