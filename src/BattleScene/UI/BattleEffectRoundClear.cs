/*
 * Runs the round-clear cutscene. Copies of the player's character models are made and ordered by
 * position. A dedicated camera takes over and plays a chase animation based on the leading
 * character or the carrier. A coroutine then waits, sets every copy walking forward, waits again,
 * and invokes the completion callback. Callers feed characters and the carrier position before
 * PlayEffectRoundClear. They swap cameras with SetCamera and UnsetCamera, and end with Destroy,
 * which restores the header and footer. OnDestroy disposes of the model copies.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using BattleScene.Logic;
using UnityEngine;

namespace BattleScene.UI
{
    public class BattleEffectRoundClear : MonoBehaviour
    {
        /// <summary>
        /// Phase lengths in seconds; the whole sequence takes 0.5 + 0.8 + 0.5 = 1.8 s before
        /// OnComplete runs.
        /// </summary>
        private const float StayUserCharactersTime = 0.5f;
        private const float MoveUserCharactersTime = 0.8f;
        private const float ChaseUserCharactersTime = 0.5f;

        [SerializeField]
        private GameObject roundClearCamera;
        [SerializeField]
        private Effect.CameraAnimation cameraAnimation;

        private System.Action OnComplete;

        /// <summary>
        /// Camera base offset used only when no character copies were added.
        /// </summary>
        private static readonly Vector3 UserCarrierPositionOffset = new Vector3(8f, 0.0f, 0.0f);
        private Vector3 carrierPosition;

        /// <summary>
        /// Pairs a model copy with its appear time, which is used as the sort tiebreak.
        /// </summary>
        private class BattleModelWithInformation
        {
            public BattleModelWithInformation(BattleModelForEffect model, float appearTime)
            {
                Model = model;
                AppearTime = appearTime;
            }

            public BattleModelForEffect Model { get; private set;}
            public float AppearTime { get; private set; }
        }

        private List<BattleModelWithInformation> userCharacterModels =
            new List<BattleModelWithInformation>();

        /// <summary>
        /// Each copy walks 30 units in +x over 5 s, so the walk keeps going for about 3.2 s after
        /// OnComplete at 1.8 s.
        /// </summary>
        private const float UserCharactersMoveToTime = 5.0f;
        private static readonly Vector3 UserCharactersMoveToVariation = new Vector3(30f, 0.0f, 0.0f);

        /// <summary>
        /// Copies the battle model's position, rotation and scale into a separate effect model, so
        /// the cutscene can move the copy freely.
        /// </summary>
        public void SetUserCharacter(long unitId, BattleModel battleModel, float appearTime)
        {
            var battleModelForEffect = new BattleModelForEffect(unitId, null, true, false);

            battleModelForEffect.SetPosition(battleModel.GetPos());
            battleModelForEffect.SetRotation(battleModel.GetTransform().rotation.eulerAngles);
            battleModelForEffect.SetScale(battleModel.GetScale());
            battleModelForEffect.SetLayer(LayerMask.NameToLayer(BattleManager.LayerMask3D));
            battleModelForEffect.ApplyAmbientColor();
            battleModelForEffect.Activate();

            var data = new BattleModelWithInformation(battleModelForEffect, appearTime);
            userCharacterModels.Add(data);
        }

        public void SetUserCarrier(Vector3 position)
        {
            carrierPosition = position;
        }

        /// <summary>
        /// Orders copies by descending x, so the front-most character comes first; x values within
        /// Mathf.Epsilon tie and fall back to ascending appear time. For example, copies at x 5, 9
        /// and 9 with appear times 2 and 1 for the two at 9 sort as (9, t1), (9, t2), (5).
        /// </summary>
        private void SortUserCharacters()
        {
            if (userCharacterModels.IsNullOrEmpty())
                return;

            userCharacterModels.Sort(delegate(BattleModelWithInformation a, BattleModelWithInformation b)
            {
                if (Mathf.Abs(a.Model.GetPosition().x - b.Model.GetPosition().x) <= Mathf.Epsilon)
                {
                    if (Mathf.Abs(a.AppearTime - b.AppearTime) <= Mathf.Epsilon)
                        return 0;

                    if (a.AppearTime < b.AppearTime)
                        return -1;

                    if (a.AppearTime > b.AppearTime)
                        return 1;

                    return 0;
                }
                else
                {
                    if (a.Model.GetPosition().x > b.Model.GetPosition().x)
                        return -1;
                    if (a.Model.GetPosition().x < b.Model.GetPosition().x)
                        return 1;

                    return 0;
                }
            });
        }

        public void SetCamera()
        {
            var cameraInEffect = roundClearCamera.GetComponent<Camera>();

            // The background is told to follow the effect camera, which also becomes the main 3D
            // camera, while the normal battle camera is hidden; UnsetCamera reverses all three.
            Singleton<BattleBG>.Instance.SetTargetCamera(cameraInEffect, BattleBG.CameraBehaviorHint.Dynamic);
            BattleManager.SetMain3DCamera(cameraInEffect);
            BattleCamera.MainCamera.gameObject.SetActive(false);
        }

        public void UnsetCamera()
        {
            Singleton<BattleBG>.Instance.SetTargetCamera(BattleCamera.MainCamera, BattleBG.CameraBehaviorHint.Linear);
            BattleCamera.MainCamera.gameObject.SetActive(true);
            BattleManager.SetMain3DCamera(null);
        }

        public void PlayEffectRoundClear(System.Action action)
        {
            Singleton<BattleUIManager>.Instance.FooterModule.HideImmediate();
            Singleton<BattleUIManager>.Instance.HeaderModule.HideImmediate(this);

            OnComplete = action;

            var cameraInEffect = roundClearCamera.GetComponent<Camera>();
            // Copying the field of view keeps the cutscene framing consistent with the battle view
            // at the moment of the switch.
            cameraInEffect.fieldOfView = BattleCamera.MainCamera.fieldOfView;

            // Must run before the coroutine, because StartCameraAnimation reads the first entry as
            // the leader.
            SortUserCharacters();

            StartCoroutine(PlayEffectRoundClearInternal());
        }

        private IEnumerator PlayEffectRoundClearInternal()
        {
            StartCameraAnimation();

            yield return StartCoroutine(StayUserCharacters());
            yield return StartCoroutine(MoveUserCharacters());
            yield return StartCoroutine(ChaseUserCharacters());

            OnComplete.Invoke();
            yield break;
        }

        private void StartCameraAnimation()
        {
            var loadedAssets = Singleton<BattleResourceManager>.Instance.GetLoadedAssets();
            var animationClip = loadedAssets.GetAnimationClip(BattleBatchAssetLoader.GetPreloadAnimationClipId(BattleBatchAssetLoader.PreloadAnimationClipKey.CameraChaseRider));

            cameraAnimation.clip = animationClip;
            if (userCharacterModels.IsNullOrEmpty())
            {
                cameraAnimation.SetBasePosition(carrierPosition + UserCarrierPositionOffset);
            }
            else
            {
                // Follows the leading character's x and y, but keeps the carrier's z depth.
                cameraAnimation.SetBasePosition(new Vector3(userCharacterModels[0].Model.GetPosition().x, userCharacterModels[0].Model.GetPosition().y, carrierPosition.z));
            }

            cameraAnimation.Play(false);
            roundClearCamera.SetActive(true);
        }

        private IEnumerator StayUserCharacters()
        {
            yield return new WaitForSeconds(StayUserCharactersTime);
        }

        private IEnumerator MoveUserCharacters()
        {
            foreach (var modelWithInformation in userCharacterModels)
            {
                modelWithInformation.Model.SetAnimation(BattleModelForEffectAnim.AnimationType.Move, null);

                // Walk coroutines run alongside this one; only the 0.8 s wait below gates the next
                // phase.
                StartCoroutine(MoveTo(modelWithInformation.Model, UserCharactersMoveToVariation,
                    UserCharactersMoveToTime));
            }

            yield return new WaitForSeconds(MoveUserCharactersTime);
        }

        private IEnumerator ChaseUserCharacters()
        {
            yield return new WaitForSeconds(ChaseUserCharactersTime);
        }

        public void Destroy()
        {
            Singleton<BattleUIManager>.Instance.FooterModule.ShowImmediate();
            Singleton<BattleUIManager>.Instance.HeaderModule.ShowImmediate(this);

            Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            foreach (var model in userCharacterModels)
            {
                model.Model.Destroy();
            }

            userCharacterModels.Clear();
            // Clearing the list reference leaves this component unusable afterwards.
            userCharacterModels = null;

            roundClearCamera = null;
            cameraAnimation = null;
            OnComplete = null;
        }

        private IEnumerator MoveTo(BattleModelForEffect model, Vector3 variation, float time)
        {
            float elapsedTotalTime = 0;
            while (elapsedTotalTime < time)
            {
                // Elapsed time is added before moving, so the summed steps can pass the full
                // duration on the last frame and slightly overshoot variation. For example, with
                // 0.02 s frames each step is 30 × 0.02 / 5 = 0.12 units.
                elapsedTotalTime += Time.deltaTime;

                Vector3 targetPosition = model.GetPosition();
                targetPosition += variation * Time.deltaTime / time;

                model.SetPosition(targetPosition);
                yield return null;
            }
        }
    }
}
