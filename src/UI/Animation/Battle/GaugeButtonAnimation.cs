/*
 * Sets a button's fill-image gauge, clamped to 0..1. It either sets the value at once or runs an
 * iTween value tween that calls SetGaugeLangth on each update. Any value of 1 fires
 * OnMaxGaugeCallback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Animation.Battle
{
    public class GaugeButtonAnimation : MonoBehaviour
    {
        public UnityAction OnMaxGaugeCallback { get; set; }

        [SerializeField]
        private Image buttonGaugeContent;
        /// <summary>
        /// Left at its default of 0.
        /// </summary>
        private readonly float ValueMin;
        private readonly float ValueMax = 1f;

        public void GaugeAnimation(float val, bool isAnim)
        {
            val = Mathf.Clamp(val, ValueMin, ValueMax);

            if (isAnim)
            {
                // NOTE:최대값 1.0 기준으로 연출 길이를 설정
                var dist = Mathf.Abs(val - buttonGaugeContent.fillAmount);

                iTween.ValueTo(this.gameObject, iTween.Hash(
                    "from", buttonGaugeContent.fillAmount,
                    "to", val,
                    "time", dist,
                    "onupdatetarget", this.gameObject,
                    "onupdate", "SetGaugeLangth"
                ));
            }
            else
            {
                SetGaugeLangth(val);
            }
        }

        private void SetGaugeLangth(float val)
        {
            buttonGaugeContent.fillAmount = val;
            if (ValueMax <= val)
            {
                if (OnMaxGaugeCallback != null) OnMaxGaugeCallback();
            }
        }
    }
}
