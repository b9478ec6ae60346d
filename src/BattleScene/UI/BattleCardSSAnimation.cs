/*
 * Drives one SpriteStudio gauge animation reached through a serialized attach controller: it is
 * hidden at Start, unhidden and played by enum index on request, and hidden and stopped again on
 * request.
 */
using UnityEngine;
using Logic = BattleScene.Logic;

namespace BattleScene.UI
{
    public class BattleCardSSAnimation : MonoBehaviour
    {
        /// <summary>
        /// Each value's integer is passed straight to AnimationPlay as the animation index, so
        /// reordering changes what plays; Blue1 is 0 and Red3 is 8.
        /// </summary>
        public enum CardGaugeSSType {
            Blue1,
            Blue2,
            Blue3,
            Green1,
            Green2,
            Green3,
            Red1,
            Red2,
            Red3
        }
	
        [SerializeField]
        private BattleSSAttachController ssGaugeController;

        /// <summary>
        /// Every call reads the root from the controller anew, so ssGaugeController has to stay
        /// assigned until OnDestroy clears it.
        /// </summary>
        private Script_SpriteStudio_Root GetGaugeSS() { return ssGaugeController.TargetSSRoot; }

        void Start()
        {
            GetGaugeSS().HideSetForce(-1, true, true);
        }

        private void StopSSAnimation(Script_SpriteStudio_Root ssRoot)
        {
            ssRoot.HideSetForce(-1, true, false);
            ssRoot.AnimationStop();
        }


        public void PlayGaugeAnimation(CardGaugeSSType type)
        {
            GetGaugeSS().HideSetForce(-1, false, false);
            GetGaugeSS().AnimationPlay( (int)type);
        }

        public void StopGaugeAnimation()
        {
            GetGaugeSS().HideSetForce(-1, true, false);
            GetGaugeSS().AnimationStop();
        }

        void OnDestroy()
        {
            ssGaugeController = null;
        }
    }
}
