/*
 * Holds the object's world Y at a fixed height, or clamps it between y_bottom and y when rangeFlg
 * is set. The clamp runs at Start, when the object is enabled again, and every frame while
 * updateFlg is true.
 */
using UnityEngine;

namespace Effect
{
	public class Pos_Y_Keep : MonoBehaviour
	{
		public bool updateFlg = true;
		public bool rangeFlg;
		public float y;
		public float y_bottom;
		private Transform myTransform;
		private bool startFlg;
		
		void Start () {

			myTransform = gameObject.transform;
			Pos_Y_Keep_main();
			startFlg = true;
		}
		
		void Update () {
			if(!updateFlg){
				return;
			}
			
			Pos_Y_Keep_main();
		}

		void Pos_Y_Keep_main(){

			if(rangeFlg){
				// In range mode y is the ceiling and y_bottom the floor; a Y already between them
				// is left untouched.
				if(y < myTransform.position.y){
					myTransform.position = new Vector3(myTransform.position.x, y, myTransform.position.z);
				}
				else if(myTransform.position.y < y_bottom){
					myTransform.position = new Vector3(myTransform.position.x, y_bottom, myTransform.position.z);
				}
			}
			else{
				myTransform.position = new Vector3(myTransform.position.x, y, myTransform.position.z);
			}
		}

		void OnEnable(){
			// OnEnable comes before Start, when myTransform is still unset, so the first enable is
			// skipped.
			if(!startFlg){
				return;
			}
			Pos_Y_Keep_main();
		}
		
	}
}
