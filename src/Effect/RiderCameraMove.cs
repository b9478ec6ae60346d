/*
 * Moves its GameObject from wherever it is at the start time to targetPos over animeTime seconds,
 * shaped by animationCurve, then removes this component. Time accumulates from frame deltas. The
 * start position is captured on the first frame past the delay, and each frame lerps every axis by
 * the curve value.
 */
using UnityEngine;


namespace Effect
{
	public class RiderCameraMove : MonoBehaviour
	{
		public float startTime;
		public float animeTime = 1.0f;
		public Vector3 targetPos;
		public AnimationCurve animationCurve = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 1));

		Transform myTransform;
		Vector3 myPos;
		/// <summary>
		/// Set once the start position has been captured, so the position is taken only after the
		/// delay.
		/// </summary>
		bool flg = false;
		float thisTime = 0;
		float graphTime = 0;
		float delayTime;

		// Use this for initialization
		void Start () {	
			myTransform = this.transform;
			delayTime = startTime;
		}

		void Update()
		{
			thisTime += Time.deltaTime;

			if(thisTime < delayTime)
			{
				return;
			}

			if( !flg )
			{
				myPos = myTransform.position;
				flg = !flg;
			}

			// Normalised progress; for example, with a delay of 0.5 and an animeTime of 2, a
			// thisTime of 1.5 gives 0.5.
			graphTime = (thisTime - delayTime)/animeTime;
			if(graphTime >= 1.0f)
			{	
				graphTime = 1.0f;
				PosMove();
				// Removes only this component, not the GameObject, leaving the position at the
				// curve's end value.
				GameObject.Destroy(this);
			}

			PosMove();
		}

		void PosMove()
		{
			float curveTime = animationCurve.Evaluate( graphTime );
			float posX = Mathf.Lerp( myPos.x , targetPos.x , curveTime );
			float posY = Mathf.Lerp( myPos.y , targetPos.y , curveTime );
			float posZ = Mathf.Lerp( myPos.z , targetPos.z , curveTime );
			myTransform.position = new Vector3( posX , posY , posZ );
		}
	}
}
