using UnityEngine;

namespace Effect
{
	/// <summary>
	/// Keeps its object at the world origin with no rotation, whatever its parent does, so a mesh
	/// built in world coordinates (such as a weapon trail's) is drawn where its vertices say.
	/// </summary>
	public class TransformWorldZero : MonoBehaviour
	{
		void LateUpdate()
		{
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;
		}
	}
}
