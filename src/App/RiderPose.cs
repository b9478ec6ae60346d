using UnityEngine;

namespace App
{
	namespace View
	{
		namespace Direction
		{
			/// <summary>
			/// Starts the pose animation, then on the second Update freezes the Animator and
			/// removes this component, so the rider holds the first frame of the pose.
			/// </summary>
			public class RiderPose : MonoBehaviour
			{
				private Animator animator;
				private int count = 0;

				// Use this for initialization
				void Start ()
				{
					this.animator = GetComponent<Animator> ();
					this.animator.Play ("pose");
				}
			
				// Update is called once per frame
				void Update ()
				{
					// Skipping the first Update gives the Animator one frame to apply the pose
					// before it is disabled.
					if (this.count != 0) {
						this.animator.enabled = false;
						Destroy (this);
					}
					++this.count;
				}
			}
		}
	}
}
