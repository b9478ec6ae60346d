/*
 * Loops the anchored x position forever: MoveRight shifts it by -15 in 0.1 seconds, then MoveLeft
 * shifts it back by +15 over 1.4 seconds, each tween's oncomplete starting the other.
 */
using UnityEngine;

public class ArrowL : MonoBehaviour {
 
	void Start () {
		MoveRight();
	}
	
	void MoveLeft(){
		iTween.MoveBy(gameObject, iTween.Hash(
					"x" , 15f,
					"time" , 1.4f,
					"isAnchors" , true,
					"easetype" , iTween.EaseType.easeOutQuad,
					"oncomplete", "MoveRight",
					"oncompletetarget", gameObject
					));
	}
	
	void MoveRight(){
		iTween.MoveBy(gameObject, iTween.Hash(
					"x" , -15f,
					"time" , 0.1f,
					"isAnchors" , true,
					"easetype" , iTween.EaseType.easeInQuad,
					"oncomplete", "MoveLeft",
					"oncompletetarget", gameObject
					));							
	}

}
