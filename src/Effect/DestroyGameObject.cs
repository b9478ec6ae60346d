/*
 * When this component is destroyed, it also destroys the assigned targetObject and clears the
 * reference.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Effect
{
    public class DestroyGameObject : MonoBehaviour
	{

		[FormerlySerializedAs("gameObject")]
		public GameObject targetObject;
	
		private void OnDestroy ()
		{
			if (targetObject != null) {
				Destroy (targetObject);
				targetObject = null;
			}
		}
	}
}
