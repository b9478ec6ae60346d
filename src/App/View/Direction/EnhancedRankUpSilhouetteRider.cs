/*
 * Builds a row of rider silhouettes for the rank-up effect. Start replaces riderModel with a clone
 * of its first child, paints the body and every child mesh with silhouetteMaterial and places the
 * clone under silhouetteModelRoot. This object is then detached from its parent, and a
 * LinkageDestroy added to that former parent destroys it along with the parent. Finally the hidden
 * first child is spread into eight staggered copies.
 */
#pragma warning disable 618
using System.Collections.Generic;
using UnityEngine;


namespace App.View.Direction
{
	public class EnhancedRankUpSilhouetteRider : MonoBehaviour
	{

		/// <summary>
		/// Lives on the former parent so that destroying the parent also removes the detached
		/// object, immediately and within the same call.
		/// </summary>
		class LinkageDestroy : MonoBehaviour
		{
			public GameObject DestroyGameObject { private get; set; }
			void OnDestroy()
			{
				if (DestroyGameObject != null)
				{
					DestroyImmediate(DestroyGameObject);
				}
			}
		}

		[SerializeField]
		private GameObject riderModel;
		[SerializeField]
		private Material silhouetteMaterial;
		[SerializeField]
		private GameObject silhouetteModelRoot;

		private GameObject duplicate;
		private List<MeshRenderer> meshRenderer = new List<MeshRenderer>();

		void Awake()
		{
			// The first child is the template for the row and stays hidden until every copy has
			// been made.
			duplicate = transform.GetChild(0).gameObject;
			duplicate.SetActive(false);
		}

		void Start()
		{
			meshRenderer.Clear();
			// The serialized reference is overwritten by the clone, which is the model that gets
			// recoloured and reparented.
			riderModel = riderModel.transform.GetChild(0).gameObject;
			riderModel = GameObject.Instantiate(riderModel);
			GameObject rider = riderModel.transform.Find("geo_Gp/bodyGeo").gameObject;

			SkinnedMeshRenderer skinned = rider.GetComponent<SkinnedMeshRenderer>();
			skinned.sharedMaterial = silhouetteMaterial;
			SerchChildMeshRenderer(riderModel.transform);
			foreach (MeshRenderer mesh in meshRenderer)
			{
				mesh.sharedMaterial = silhouetteMaterial;
			}

			riderModel.transform.parent = silhouetteModelRoot.transform;
			riderModel.transform.localPosition = Vector3.zero;
			riderModel.transform.localEulerAngles = Vector3.zero;
			riderModel.transform.localScale = Vector3.one;

			// 親のGameObeectを破棄する時、モニタリングし連動して消す用のクラス追加
			transform.parent.gameObject.AddComponent<LinkageDestroy>().DestroyGameObject = this.gameObject;

			// GameObjectの繋がりを切る。親のGameObeectを破棄時に、モニタリングし連動して消すので。
			transform.parent = null;
			transform.localPosition = Vector3.zero;
			transform.transform.localEulerAngles = Vector3.zero;
			transform.transform.localScale = Vector3.one;
			
			SilhouetteDuplicat(duplicate);
		}

		private void SerchChildMeshRenderer(Transform transform)
		{
			foreach (Transform child in transform)
			{
				MeshRenderer mesh = child.GetComponent<MeshRenderer>();
				if (mesh != null)
				{
					meshRenderer.Add(mesh);
				}
				SerchChildMeshRenderer(child);
			}
		}

		/// <summary>
		/// X positions alternate sides and widen by 0.5 every second copy. The source sits at 0.7
		/// and the copies at -0.7, 1.2, -1.2, 1.7, -1.7, 2.2 and -2.2. Each copy starts 0.075 s
		/// after the previous one, so the last starts at 0.525 s.
		/// </summary>
		private void SilhouetteDuplicat(GameObject sourceObjectt)
		{
			float length = 0.7f;
			float incremental = 0.5f;
			float interval = 0.075f;
			float createInterval = 0.0f;
			sourceObjectt.transform.localPosition = new Vector3(length, 0.0f, 0.0f);
			for (int i = 1; i < 8; i++)
			{
				length *= (-1.0f);
				if (i % 2 == 0)
				{
					length += incremental;
				}
				GameObject obj = Instantiate(sourceObjectt);
				obj.transform.parent = sourceObjectt.transform.parent;
				obj.transform.localPosition = new Vector3(length, 0.0f, 0.0f);
				createInterval += interval;
				SetAnimeInterval(obj, createInterval);
				obj.SetActive(true);
			}
			// The source is shown last and gets no added delay.
			duplicate.SetActive(true);
		}

		/// <summary>
		/// Only DirectionMeshAnime components are shifted, on obj and all its descendants.
		/// </summary>
		private void SetAnimeInterval(GameObject obj, float stVal)
		{
			DirectionMeshAnime[] compos = obj.GetComponents<DirectionMeshAnime>();
			foreach (DirectionMeshAnime compo in compos)
			{
				compo.StartTime += stVal;
			}
			for (int i = 0; i < obj.transform.childCount; ++i)
			{
				GameObject childObj = obj.transform.GetChild(i).gameObject;
				SetAnimeInterval(childObj, stVal);
			}
		}
	}
}
