/*
 * Mirrors the object by negating its local scale on each chosen axis once at start, then disables
 * itself.
 */
using UnityEngine;

namespace Effect
{
	public class Mirror : MonoBehaviour
	{
		public bool mirrorX;
		public bool mirrorY;
		public bool mirrorZ;
		
		void Start () {
			if(mirrorX || mirrorY || mirrorZ){
				ScaleChange();
			}
		}

		void ScaleChange(){
			Transform tr = transform;
			// Each chosen axis is negated, so applying it twice would undo the mirror.
			Vector3 s = new Vector3(mirrorX ? -tr.localScale.x : tr.localScale.x,
			mirrorY ? -tr.localScale.y : tr.localScale.y,
			mirrorZ ? -tr.localScale.z : tr.localScale.z);
			tr.localScale = s;
			enabled = false;		
		}
	}
}
