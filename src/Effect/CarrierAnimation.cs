using UnityEngine;
namespace Effect
{
    /// <summary>
    /// Moves the user carrier along a locator clip at the battle start: the locator's X, shifted
    /// by the clip's initial X offset, is added to the carrier's position at the start, so the
    /// carrier ends where the clip's locator ends.
    /// </summary>
    public class CarrierAnimation : MonoBehaviour
    {
        [SerializeField]
        private GameObject locator = null;

        private Animation mAnimation;
        private AnimationClip clip;
        private BattleScene.UI.BattleCarrier carrier;
        private Vector3 startPos;
        private float initialPosXOffset;
        private float thisTime;

        public void StartCameraAnimation(AnimationClip clip, float initialPosXOffset, BattleScene.UI.BattleCarrier carrier)
        {
            this.clip = clip;
            this.carrier = carrier;
            this.initialPosXOffset = initialPosXOffset;
            this.startPos = carrier.GetPos(BattleScene.UI.BattleCarrier.CarrierAlignment.Center);
            this.thisTime = 0f;

            if (locator == null)
            {
                locator = gameObject;
            }
            mAnimation = locator.GetComponent<Animation>();
            if (mAnimation == null)
            {
                mAnimation = locator.AddComponent<Animation>();
            }
            if (clip != null)
            {
                mAnimation.AddClip(clip, clip.name);
                mAnimation.Play(clip.name);
            }
            enabled = true;
        }

        void LateUpdate()
        {
            if (carrier == null || clip == null)
            {
                return;
            }
            thisTime += Time.deltaTime;

            var pos = startPos;
            pos.x += locator.transform.localPosition.x + initialPosXOffset;
            carrier.SetPos(pos, BattleScene.UI.BattleCarrier.CarrierAlignment.Center);

            if (clip.length < thisTime)
            {
                carrier = null;
                enabled = false;
            }
        }

        void OnDestroy()
        {
            carrier = null;
            clip = null;
        }
    }
}
