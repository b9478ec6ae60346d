/*
 * Reparents the object under targetObj once startTime has passed, optionally zeroing its local
 * position and rotation; enabling the object again re-arms this.
 */
using UnityEngine;

namespace Effect
{
	public class ParentChange : MonoBehaviour {
		public Transform targetObj;
		public float startTime;
		public bool pos = true;
		public bool rot = true;
		private float thisTime;
		private bool stopFlg;
		
		void Update () {
			
			if(stopFlg) return;
			
			thisTime += Time.deltaTime;
			
			if(thisTime > startTime){	
				Transform thisTransform = gameObject.transform;
				// Setting parent keeps the world pose, so with pos or rot off the object stays
				// where it was in the world.
				thisTransform.parent = targetObj;
				if(pos){
					thisTransform.localPosition = Vector3.zero;
				}
				if(rot){
					thisTransform.localEulerAngles = Vector3.zero;
				}
				stopFlg = true;
				
			}
		}
		
		void OnEnable () {
			
			thisTime = 0;
			stopFlg = false;
			
		} 
	}
}
