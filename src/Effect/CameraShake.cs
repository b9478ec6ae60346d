/*
 * Shakes a camera or chosen object for a set time by adding curve-driven offsets to its local
 * position and local Euler angles every frame, then puts both back. Start picks the target
 * transform and records its resting pose. Update loops each axis's curve over that axis's own
 * period and scales the result by the strength curve over the whole run. When the run ends, Update
 * destroys this component so that OnDestroy restores the recorded pose. Update divides by the
 * period fields, so Start must run first.
 */
using UnityEngine;

namespace Effect
{
	public class CameraShake : MonoBehaviour 
	{
		public class Curve
		{
			public Curve () {}
		}
		
		private const int LinearTangentMode = 21;
		
		public GameObject obj;
		/// <summary>
		/// 개시 시간
		/// </summary>
		public float startTime = 0;
		/// <summary>
		/// 애니메이션 시간
		/// </summary>
		public float animeTime = 1.0f;
		/// <summary>
		/// 강도 그래프
		/// </summary>
		public AnimationCurve strength = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		/// <summary>
		/// 위치용 각 축의 1 여러 시간
		/// </summary>
		public Vector3 posTime = new Vector3(0.15f, 0.18f, 0.33f);
		/// <summary>
		/// 위치용 각 축의 최대치
		/// </summary>
		public Vector3 pos_Val = new Vector3(0.6f, 0.6f, 0.5f);
		/// <summary>
		/// 위치의 X 축 그래프
		/// </summary>
		public AnimationCurve posX = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// 위치의 Y 축 그래프
		/// </summary>
		public AnimationCurve posY = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// 위치의 Z 축 그래프
		/// </summary>
		public AnimationCurve posZ = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// 회전용 각 축의 1 여러 시간
		/// </summary>
		public Vector3 rotTime = new Vector3(0.15f, 0.18f, 0.33f);
		/// <summary>
		/// 회전용 각 축의 최대치
		/// </summary>
		public Vector3 rot_Val = new Vector3(0.6f, 0.6f, 0.5f);
		/// <summary>
		/// 회전의 X 축 그래프
		/// </summary>
		public AnimationCurve rotX = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// 회전 Y 축 그래프
		/// </summary>
		public AnimationCurve rotY = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// 회전 Z 축 그래프
		/// </summary>
		public AnimationCurve rotZ = new AnimationCurve
		(
			new Keyframe(0, 1) { tangentMode = LinearTangentMode },
			new Keyframe(0.24f, -0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.5f, 0.9f) { tangentMode = LinearTangentMode },
			new Keyframe(0.77f, -1.1f) { tangentMode = LinearTangentMode },
			new Keyframe(1f, 1) { tangentMode = LinearTangentMode }
		);
		/// <summary>
		/// The target transform chosen in Start. It stays null if Start never ran, which OnDestroy
		/// checks before restoring anything.
		/// </summary>
		private Transform mainCamTransform = null;
		/// <summary>
		/// The resting local position and angles. These starting values are replaced in Start
		/// before any use. Each frame's offset is added to these rather than to the current pose,
		/// so offsets do not build up from frame to frame.
		/// </summary>
		private Vector3 oriPos = new Vector3(0.25f, 0.3f, 0.18f);
		private Vector3 oriRot = new Vector3(1, 1, 2);
		/// <summary>
		/// Seconds since this component began updating. The shake waits until this reaches
		/// startTime, so startTime works as a delay.
		/// </summary>
		private float thisTime;
		private float graphTime;
		private float deltaTime;
		private float mainTime;
		public Xft.XffectComponent xffectComponent;
		public Camera MyCamera
		{
			get {
				return xffectComponent.MyCamera;
			}
		}
		void Start () 
		{
			// 오브젝트가 없는 경우는 메인 카메라를 조작한다
			if (this.obj == null) 
			{
				// Falls back to the main camera when there is no effect component or it reports no
				// camera. The null check must come first because MyCamera dereferences
				// xffectComponent.
				if(xffectComponent != null && MyCamera != null){
					mainCamTransform = MyCamera.transform;
				}
				else {
					mainCamTransform = Camera.main.transform;
				}
			}
			else 
			{
				mainCamTransform = obj.transform;
			}
			oriPos = mainCamTransform.localPosition;
			oriRot = mainCamTransform.localEulerAngles;
			
			// A zero period would divide by zero in Update, so near-zero periods are raised to
			// 0.01 seconds.
			if (Mathf.Approximately (posTime.x, 0)) posTime.x = 0.01f;
			if (Mathf.Approximately (posTime.y, 0)) posTime.y = 0.01f;
			if (Mathf.Approximately (posTime.z, 0)) posTime.z = 0.01f;
			
			if (Mathf.Approximately (rotTime.x, 0)) rotTime.x = 0.01f;
			if (Mathf.Approximately (rotTime.y, 0)) rotTime.y = 0.01f;
			if (Mathf.Approximately (rotTime.z, 0)) rotTime.z = 0.01f;
		}
		
		void Update () 
		{
			thisTime += Time.deltaTime;
			mainTime = thisTime - startTime;

			// The shake ends once thisTime reaches startTime + animeTime. Destroy(this) removes
			// only this component, and OnDestroy then restores the pose.
			if(thisTime >= animeTime + startTime)
				Destroy (this);
			else if(thisTime >= startTime)
			{
				// Dividing by the period and keeping the remainder loops each curve over [0, 1).
				// For example, with mainTime 0.2 and posTime.x 0.15 the phase is 1.333 % 1 =
				// 0.333, so X is posX at 0.333 times pos_Val.x. Axes with different periods drift
				// in and out of step.
				Vector3 pos = new Vector3
				(
					posX.Evaluate (mainTime / posTime.x % 1) * pos_Val.x,
					posY.Evaluate (mainTime / posTime.y % 1) * pos_Val.y,
					posZ.Evaluate (mainTime / posTime.z % 1) * pos_Val.z
				);
				
				// Uses the same looping as position. The result is added to localEulerAngles, so
				// rot_Val is in degrees.
				Vector3 rot = new Vector3
				(
					rotX.Evaluate (mainTime / rotTime.x % 1) * rot_Val.x,
					rotY.Evaluate (mainTime / rotTime.y % 1) * rot_Val.y,
					rotZ.Evaluate (mainTime / rotTime.z % 1) * rot_Val.z
				);
				
				// The fraction of the run elapsed, rising from 0 toward 1, which is used to read
				// the strength envelope. With the default flat strength curve the amplitude stays
				// constant.
				graphTime = mainTime / animeTime;
				
				mainCamTransform.localPosition = oriPos + pos * strength.Evaluate (graphTime);
				
				mainCamTransform.localEulerAngles = oriRot + rot * strength.Evaluate (graphTime);
			}
		}

		/// <summary>
		/// This also runs when the object is destroyed mid-shake, so the target is left at its
		/// resting pose either way.
		/// </summary>
		void OnDestroy()
		{
			if (mainCamTransform == null)
			{
				return;
			}

			mainCamTransform.localPosition = oriPos;
			mainCamTransform.localEulerAngles = oriRot;
		}
	}
}
