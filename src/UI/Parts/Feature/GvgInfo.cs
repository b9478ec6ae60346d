/*
 * Shows the GVG status panel for a user's feature: the round status text, both guilds' details, a
 * gauge of the own guild's share of ep and an effect animation picked by comparing ep. UpdateView
 * needs a match with details and drives the other methods. The effect is rebuilt on each call from
 * the prefab held by the feature asset loader.
 */
using UnityEngine;
using UnityEngine.UI;
using App.View.Direction;

namespace UI.Parts.Feature
{
    /// <summary>
    /// GVG情報
    /// </summary>
    public class GvgInfo : MonoBehaviour
    {
        /// <summary>
        /// Values are passed as the animation number to AnimationPlay, so they must match the
        /// prefab's animation order.
        /// </summary>
        private enum GaugeEffectNo
        {
            Same = 0,
            Dominance = 1,
            Backfoot = 2,

        }

        [SerializeField]
        private Text gvgConditionText;

        [SerializeField]
        private GameObject gvgInfo;

        [SerializeField]
        private GvgInfoGuildDetail ownGuind;
        [SerializeField]
        private GvgInfoGuildDetail targetGuind;

        [SerializeField]
        private Slider gauge;

        [SerializeField]
        private GameObject ssRootGaugeEffect;
        private Script_SpriteStudio_Root ssGaugeEffect;

        // ゲージ関連
        private const int GaugeMin = 20;
        private const int GaugeMax = 80;

        /// <summary>
        /// Update View
        /// </summary>
        /// <param name="userFeature"></param>
        public void UpdateView(App.Model.UserFeature userFeature)
        {
            // Without match details nothing is updated and the previous view stays.
            if (!userFeature.HasMatch() || !userFeature.match.HasDetails())
            {
                Debug.LogError("match detail nod found");
                return;
            }

            App.Model.GvgRound round = userFeature.round;
            App.Model.GvgMatch match = userFeature.match;
            App.Model.GvgMatch.MatchDetails details = match.details;

            // アニメの再生
            SetSSAnimation(details);

            // 支配優勢判定
            bool isRoundOpen = round != null && !round.IsBefore();
            // The marker appears only once the round has started; then the own guild gets it when
            // it wins or dominates, otherwise the target does, and with no open round neither
            // does.
            bool isDominance = isRoundOpen && userFeature.match.IsWinOrDominance();

            // state
            gvgConditionText.text = userFeature.HasRound() ? userFeature.round.GetStatusText() : "---";

            // ギルド情報のセット
            ownGuind.UpdateView(details.own, isDominance);
            targetGuind.UpdateView(details.target, isRoundOpen && !isDominance);

            // ゲージ
            gauge.value = GetGaugeValue(userFeature.match.details);
        }

        /// <summary>
        /// ゲージエフェクトアニメ再生
        /// </summary>
        /// <param name="details"></param>
        private void SetSSAnimation(App.Model.GvgMatch.MatchDetails details)
        {
            // Missing loader or prefab only logs and returns, leaving any earlier effect in place.
            App.FeatureBatchAssetLoader assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<App.FeatureBatchAssetLoader>();
            if (assetLoader == null)
            {
                Debug.LogError("assetLoader is null");
                return;
            }

            App.FeatureLoadedAssets assets = assetLoader.GetLoadedAssets();
            if(assets.ssVScore == null)
            {
                Debug.LogError("VScore prefab is null");
                return;
            }

            // A new effect is created on every call and the previous one is removed.
            if (ssGaugeEffect != null)
            {
                Destroy(ssGaugeEffect.gameObject);
            }
            ssGaugeEffect = Instantiate(assets.ssVScore).GetComponent<Script_SpriteStudio_Root>();
            ssGaugeEffect.transform.SetParent(ssRootGaugeEffect.gameObject.transform, false);

            ssGaugeEffect.AnimationPlay((int)GetGaugeEffectNo(details), 0, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
        }

        /// <summary>
        /// ゲージエフェクトアニメ番号取得
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        private GaugeEffectNo GetGaugeEffectNo(App.Model.GvgMatch.MatchDetails details)
        {
            // No target, or equal ep, gives Same; for example own 40 and target 30 gives
            // Dominance, own 20 and target 30 gives Backfoot.
            if (!details.HasTarget() || details.own.ep == details.target.ep)
            {
                return GaugeEffectNo.Same;
            }

            return details.own.ep > details.target.ep ? GaugeEffectNo.Dominance : GaugeEffectNo.Backfoot;
        }

        /// <summary>
        /// ゲージ値取得
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected int GetGaugeValue(App.Model.GvgMatch.MatchDetails details)
        {
            if (!details.HasTarget())
            {
                // Without a target the gauge sits at the midpoint.
                return 50;
            }

            int total = details.own.ep + details.target.ep;
            if (total <= 0)
            {
                // A total of zero or less would divide by zero below, so the midpoint is used.
                return 50;
            }
            
            // Float division, then rounding and clamping: own 30, target 10 gives 75 and stays 75;
            // own 90, target 10 gives 90, clamped to 80.
            int value = Mathf.RoundToInt((float)details.own.ep / total * 100);
            return Mathf.Clamp(value, GaugeMin, GaugeMax);
        }
    }
}
