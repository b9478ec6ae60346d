/*
 * Drives the sortie button for a GVG feature. UpdateView stores the user feature, then rebuilds
 * the button animation, sets up the round countdown and shows the request count. The animation
 * number comes from the round state and the match result; the timer counts toward the round's
 * start or end and is handed onTimerEndCallback. UpdateView must run first because SetTimer and
 * GetSortieAnimeNo read the stored userFeature.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Feature
{
    /// <summary>
    /// 出撃ボタン
    /// </summary>
    public class SortieParts : MonoBehaviour
    {
        /// <summary>
        /// Values are passed as the animation number to AnimationPlay and must match the button
        /// prefab's animation order.
        /// </summary>
        public enum SortieAnimeNo
        {
            Disabled = 0,
            Lose = 1,
            Open = 2,
            Win = 3,
        }

        [SerializeField]
        private GameObject ssRootSortieButton;

        [SerializeField]
        private GameObject timerObj;

        [SerializeField]
        private GameObject requestObj;

        [SerializeField]
        private FeatureTimer timer;

        [SerializeField]
        private Text timerText;

        [SerializeField]
        private Text requestNumText;
        
        /// <summary>
        /// Feature Entity
        /// </summary>
        App.Model.UserFeature userFeature;

        Script_SpriteStudio_Root ssSortieButton;


        /// <summary>
        /// Set by the owner before UpdateView, since SetTimer passes its current value to the
        /// timer.
        /// </summary>
        public System.Action onTimerEndCallback;

        
        /// <summary>
        /// Update View
        /// </summary>
        /// <param name="userFeature"></param>
        public void UpdateView(App.Model.UserFeature userFeature)
        {
            // Without match details the stored feature is not replaced and nothing is redrawn.
            if (!userFeature.HasMatch() || !userFeature.match.HasDetails())
            {
                Debug.LogError("match detail nod found");
                return;
            }
            // Kept because SetTimer and GetSortieAnimeNo read it without parameters.
            this.userFeature = userFeature;

            // アニメの再生
            SetSSAnimation();

            // Timer
            SetTimer();

            // Request Num
            bool isVisibile = userFeature.HasRound() && userFeature.round.IsOpen() && userFeature.rescue_count >= 0;
            // The count shows only while a round is open and rescue_count is zero or more; a
            // negative count hides the whole block.
            if (isVisibile)
            {
                requestNumText.text = userFeature.rescue_count.ToString();
            }
            requestObj.SetActive(isVisibile);
        }

        private void SetTimer()
        {
            App.Model.GvgRound round = userFeature.round;
            App.Model.GvgMatch.MatchDetails details = userFeature.match.details;

            // Hidden with no round, or when the round is closed and has no next round.
            if (round == null || (!round.has_next && round.IsClose()))
            {
                timerObj.SetActive(false);
                return;
            }

            string textKey = string.Empty;
            int seconds = 0;
            if (round.IsBefore())
            {
                textKey = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_TIMER_BEFORE");
                // The cast truncates to whole seconds; a start time already past gives zero or
                // negative seconds.
                seconds = (int)(userFeature.round.start_date - App.Util.AppTime.Now).TotalSeconds;
            }
            else if (round.IsOpen())
            {
                textKey = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_TIMER_OPEN");
                seconds = (int)(userFeature.round.end_date - App.Util.AppTime.Now).TotalSeconds;
            }
            else
            {
                // Closed round with a next one: counts to one day after this round's start with
                // the before-start text; a start at 10:00 counts down to 10:00 the next day.
                textKey = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_TIMER_BEFORE");
                seconds = (int)(round.start_date.AddDays(1) - App.Util.AppTime.Now).TotalSeconds;
            }

            // Three two-digit fields, as in 02:05:09.
            timer.SetFormat("{0:00}:{1:00}:{2:00}");
            timer.Initialize(seconds);
            timerText.text = textKey;

            timerObj.SetActive(true);
            // Started only after the object is shown, with the callback's value at this moment.
            timer.PlayCallback(onTimerEndCallback);
        }


        /// <summary>
        /// 出撃ボタンアニメ再生
        /// </summary>
        private void SetSSAnimation()
        {
            App.FeatureBatchAssetLoader assetLoader = Singleton<ResourceManager>.Instance.GetAssetLoader<App.FeatureBatchAssetLoader>();
            if (assetLoader == null)
            {
                Debug.LogError("assetLoader is null");
                return;
            }

            App.FeatureLoadedAssets assets = assetLoader.GetLoadedAssets();
            if (assets.battleBtn == null)
            {
                Debug.LogError("battleBtn prefab is null");
                return;
            }

            SortieAnimeNo animeNo = GetSortieAnimeNo();

            // Each UpdateView replaces the earlier button instance with a new one.
            if (ssSortieButton != null)
            {
                Destroy(ssSortieButton.gameObject);
            }
            ssSortieButton = Instantiate(assets.battleBtn).GetComponent<Script_SpriteStudio_Root>();
            ssSortieButton.transform.SetParent(ssRootSortieButton.gameObject.transform, false);
            ssSortieButton.AnimationPlay((int)animeNo, GetAnimationPlayTimes(animeNo), -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);
        }

        private SortieAnimeNo GetSortieAnimeNo()
        {
            App.Model.GvgRound round = userFeature.round;
            App.Model.GvgMatch.MatchDetails details = userFeature.match.details;

            // No round or a round not yet started shows the disabled button.
            if (round == null || round.IsBefore())
            {
                return SortieAnimeNo.Disabled;
            }

            if (round.IsOpen())
            {
                return SortieAnimeNo.Open;
            }

            App.Model.GvgMatch.MatchStatus matchStatus = userFeature.match.status;
            // A closed round whose match has no status or no target also shows the disabled
            // button.
            if (matchStatus == App.Model.GvgMatch.MatchStatus.none || !details.HasTarget())
            {
                return SortieAnimeNo.Disabled;
            }

            // A closed round with a result shows Win when the match is won or dominant, otherwise
            // Lose.
            return userFeature.match.IsWinOrDominance() ? SortieAnimeNo.Win : SortieAnimeNo.Lose;
        }

        private int GetAnimationPlayTimes(SortieAnimeNo no)
        {
            // Open is passed a play count of 0 and every other state a count of 1.
            return no == SortieAnimeNo.Open ? 0 : 1;
        }
    }
}
