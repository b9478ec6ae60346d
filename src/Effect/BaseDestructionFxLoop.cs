/*
 * Keeps a set of Xffect effects looping by reactivating and resetting each one whose object has
 * gone inactive, and stops them gradually on request. A per-effect timer list, built in Start in
 * step with xfxCompos, measures the time since each effect last restarted.
 */
using UnityEngine;
using Xft;
using System.Collections.Generic;
namespace Effect
{
    public class BaseDestructionFxLoop: MonoBehaviour
    {
        public bool loop;
        public XffectComponent[] xfxCompos;
        bool stopFlg = false;
        private List<float> time = new List<float>();
        void Start()
        {
            foreach (XffectComponent xffect in xfxCompos)
            {
                time.Add(0.0f);
            }
            
        }
        void Update()
        {
            if (stopFlg)
                return;

            if (loop)
            {
                int index = 0;
                foreach (XffectComponent xffect in xfxCompos)
                {
                    // The timer restarts only when its effect is found inactive and reactivated.
                    time[index] += Time.deltaTime;
                    if (xffect.gameObject.activeSelf == false)
                    {
                        time[index] = 0.0f;
                        xffect.gameObject.SetActive(true);
                        xffect.Reset();
                    }
                    index++;

                }
            }
        }
        public void StopSmoothly()
        {
            stopFlg = true;
            int index = 0;
            foreach (XffectComponent xffect in xfxCompos)
            {
                xffect.StopSmoothly(1.0f);
                EffectLayer[] effectLayers = xffect.GetComponentsInChildren<EffectLayer>();
                foreach (EffectLayer effectLayer in effectLayers)
                {
                    // Layers whose start time has not yet been reached since the last restart get
                    // a zero emit rate, so they never begin emitting during the fade. StopSmoothly
                    // also halts the loop until the object is enabled again.
                    if (effectLayer.StartTime > time[index])
                    {
                        effectLayer.EmitRate = 0.0f;
                    }
                }
                index++;
            }
        }
        void OnEnable()
        {
            stopFlg = false;
        }
    }
}
