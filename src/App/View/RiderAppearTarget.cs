/*
 * Points a Constraint component on a configured transform at a new target object, adding the
 * component when it is missing.
 */
using UnityEngine;

namespace App.View
{
    public class RiderAppearTarget : MonoBehaviour
    {                    
        [SerializeField] Transform targetObject;                                            

        /// <summary>
        /// target変更
        /// </summary>
        /// <param name="target"></param>
        public void SetTarget(GameObject target)
        {
            if(targetObject != null)
            { 
                var constraint = targetObject.GetComponent<Effect.Constraint>();
                if(constraint == null)
                {
                    constraint = targetObject.gameObject.AddComponent<Effect.Constraint>();
                }
                constraint.targetCangeUpdate = true;
                constraint.targetObj = target;
                // Switching enabled off and then on runs the constraint's OnDisable and OnEnable
                // after the new target and flag are set, provided its object is active.
                constraint.enabled = false;
                constraint.enabled = true;
            }
            else
            {
                Debug.LogError("targetObject Not Found!");
            }
        }

    }
}
