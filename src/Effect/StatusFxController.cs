/*
 * Controls a status effect. Start registers this object with a parent ReuseManager so that it is
 * reactivated on reuse, and tints every child EffectLayer by color; Update spins the target object
 * about Y. StopSmoothly fades smoothStopxfxCompo and hides this object one second later, and
 * OnEnable clears that stop.
 */
using UnityEngine;
using Xft;
namespace Effect
{
    public class StatusFxController : MonoBehaviour
    {
        public GameObject targetObj;
        public bool targetObjCheck = true;
        public bool colorCheck = true;
        public int type;
        public Color color = Color.white;
        private Transform targetTransform;
        private float time;
        
        private float space = 51.42857f;
        public XffectComponent smoothStopxfxCompo;
        private float thisTime;
        private bool stopFlg = false;
        void Start()
        {
            ReuseManager xfxReuseMgr = gameObject.GetComponentInParent<ReuseManager>();
            if (xfxReuseMgr != null && !xfxReuseMgr.reuseObjects.Contains(gameObject))
            {
                xfxReuseMgr.reuseObjects.Add(gameObject);
            }

            // Without a target, the component disables itself and the tint step is skipped.
            if(targetObjCheck)
            {
                if(targetObj == null)
                {
                    enabled = false;
                    return;
                }
                targetTransform = targetObj.transform;
            }
            if(colorCheck)
            {
                EffectLayer[] effectLayers = GetComponentsInChildren<EffectLayer>();
                foreach (EffectLayer effectLayer in effectLayers)
                {
                    // The tint multiplies the layer colour and is applied once per Start.
                    effectLayer.Color1 *= color;
                }
            }
        }
        void Update()
        {
            if (stopFlg)
            {
                thisTime += Time.deltaTime;
                if(thisTime >= 1.0f)
                {
                    gameObject.SetActive(false);
                }
            }
            if(targetObjCheck)
            {
                // Makes one full turn per second of real time, so time scale has no effect, and
                // each type step adds space degrees. Example: at 0.25 s with type 2 the angle is
                // 90 + 102.85714.
                time = Time.realtimeSinceStartup%1;
                targetTransform.localEulerAngles = new Vector3(0, (time)*360+ space*type, 0);
            }
        }
        public void StopSmoothly()
        {
            smoothStopxfxCompo.StopSmoothly(1.0f);
            stopFlg = true;
            thisTime = 0.0f;
        }
        void OnEnable()
        {
            stopFlg = false;
            thisTime = 0.0f;
        }
    }
}
