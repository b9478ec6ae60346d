/*
 * Every frame, sets the attached object's world rotation to the Euler angles in rot, so parent
 * rotation does not turn it.
 */
using UnityEngine;

namespace Effect
{
    /// <summary>
    /// 回転固定クラス
    /// </summary>
    public class FixedRotation : MonoBehaviour
    {
        public Vector3 rot;


        private Transform myTransform;      // このコンポーネントをアタッチしているゲームオブジェクトのTransform

        void Start()
        {
            myTransform = gameObject.transform;
        }

        void Update()
        {
            myTransform.eulerAngles = rot;
        }
    }
}
