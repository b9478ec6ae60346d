/*
 * Ping-pongs the object's anchored x by 10 units forever, 0.6 seconds per leg.
 */
using UnityEngine;

public class ArrowS : MonoBehaviour {
	
	void Start () {
		iTween.MoveBy(gameObject, iTween.Hash(
					"x" , 10f,
					"time" , 0.6f,
					"looptype" , iTween.LoopType.pingPong,
					"isAnchors" , true
					));
	}
}
