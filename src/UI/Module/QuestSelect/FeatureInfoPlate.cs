/*
 * Fills a feature's info panel with three things: the EP figures or collection label, a
 * top/left/right button row that opens webviews or the emblem scene, and the reward area. Show
 * stores the feature, looks up the user's progress in UserData, and then runs UpdateEp,
 * UpdateButton and UpdateReward in that order. UpdateEp is public and is called again on its own
 * after a supply. SetFooterActive lets the supply view hide the footer. Guild features get no
 * button row and no reward view.
 */
using System;
using System.Collections;
using System.Linq;
using App.Model;
using UI.Parts.Feature;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
    public class FeatureInfoPlate : MonoBehaviour
    {
        /// <summary>
        /// Pairs the top button with its label so the text set in UpdateButton matches the listener
        /// it gets.
        /// </summary>
        [Serializable]
        private class ButtonTuple
        {
            public Button button;
            public Text text;
        }

        [SerializeField] private Text epLabel = null;
        [SerializeField] private Text epText = null;
        [SerializeField] private Text gainEpText = null;
        [SerializeField] private GameObject buttonParent = null;
        [SerializeField] private ButtonTuple topButtonTuple = null;
        [SerializeField] private Button leftButton = null;
        [SerializeField] private Button rightButton = null;
        [SerializeField] private Text leftButtonText = null;
        [SerializeField] private GameObject footer = null;
        [SerializeField] private NextReward nextReward = null;
        [SerializeField] private GameObject nextRewardLabel = null;
        [SerializeField] private Text afterRewardText = null;
        [SerializeField] private CollectionItems collectioItems = null;

        /// <summary>
        /// Set by Show and read later by UpdateEp and ShowWebview, so Show must run with a non-null
        /// feature before UpdateEp is called.
        /// </summary>
        private App.Model.Feature feature = null;

        public void Show(Quest quest, App.Model.Feature feature, Action<string> onChangeTitle, Action<string> onLoadStageImage)
        {
            // Assigned before the null check, so a null feature also clears the previous one and
            // later ShowWebview calls only log.
            this.feature = feature;
            if (feature == null)
            {
                Debug.LogError("feature is null.");
                return;
            }

            // May be null when the user has no progress for this feature; UpdateEp then shows 0
            // EP.
            var userFeature = UserData.Feature.FindById(feature.id);
            UpdateEp(userFeature);
            UpdateButton(quest, feature);
            UpdateReward(userFeature, feature);
        }

        public void UpdateEp(UserFeature userFeature)
        {
            epText.enabled = !feature.IsCollection();
            if (feature.IsCollection())
            {
                this.epLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_COLLECTION_LABEL");
                this.gainEpText.enabled = false;
            }
            else
            {
                this.epLabel.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_EP_LABEL");
                if (userFeature != null)
                {
                    this.epText.text = userFeature.total_ep.ToString();
                    this.gainEpText.enabled = userFeature.IsChangeEp();
                    // The gain is total_ep minus before_ep, formatted with a plus sign: total 1200
                    // and before 1000 show "+200". ResetBeforeEp is called once the values have
                    // been read.
                    this.gainEpText.text = (userFeature.total_ep - userFeature.before_ep).ToString("+0");
                    userFeature.ResetBeforeEp();
                }
                else
                {
                    this.epText.text = "0";
                    this.gainEpText.enabled = false;
                }
            }
        }

        private void UpdateReward(UserFeature userFeature, App.Model.Feature feature)
        {
            // Next reward is shown only for features that are neither collection nor guild;
            // collection items are shown only for collection features.
            this.nextReward.gameObject.SetActive(!(feature.IsCollection() || feature.IsGuildFeature()));
            this.collectioItems.gameObject.SetActive(feature.IsCollection());

            if (feature.IsCollection())
            {
                this.collectioItems.UpdateView(feature.ItemIds);
            }
            else if (!feature.IsGuildFeature())
            {
                // A null result from UpdateView swaps the next-reward label for afterRewardText.
                var next = this.nextReward.UpdateView(userFeature);
                this.nextRewardLabel.gameObject.SetActive(next != null);
                this.afterRewardText.gameObject.SetActive(next == null);

                // Evolution takes priority, then features with ranking disabled; any other feature
                // gets the ranking title.
                if (feature.IsEvolution())
                {
                    this.afterRewardText.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_MY_BANNER_TREASURE");
                }
                else if (!feature.IsEnableRanking())
                {
                    this.afterRewardText.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_DISABLE_RANKING_TITLE");
                }
                else
                {
                    this.afterRewardText.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_RANKING_TITLE");
                }
            }
        }

        private void UpdateButton(Quest quest, App.Model.Feature feature)
        {
            // Listeners are cleared on every Show so repeated calls do not stack handlers, and
            // this runs before the guild early return so guild features keep none.
            this.topButtonTuple.button.onClick.RemoveAllListeners();
            this.leftButton.onClick.RemoveAllListeners();
            this.rightButton.onClick.RemoveAllListeners();

            this.buttonParent.SetActive(!feature.IsGuildFeature());
            if (feature.IsGuildFeature()) return;

            if (feature.IsEnableRanking())
            {
                this.topButtonTuple.button.onClick.AddListener(() => ShowWebview("webview/feature/ranking"));
                this.topButtonTuple.text.text = Singleton<LocaleTextManager>.Instance.GetText("RANKING");
            }
            else
            {
                this.topButtonTuple.button.onClick.AddListener(() => ShowWebview("webview/feature/index"));
                this.topButtonTuple.text.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_TOP");
            }

            if (feature.IsCollection())
            {
                this.leftButton.onClick.AddListener(() =>
                {
                    var tableInitParam = new Hashtable()
                    {
                        { RiderEmblemCreatePackage.Keys.ViewType.ToString(), ItemRecipe.ItemRecipeType.collection.ToString() },
                        { RiderEmblemCreatePackage.Keys.BackLabel.ToString(), SceneLabel.QuestSelect },
                        { RiderEmblemCreatePackage.Keys.BackAreaId.ToString(), quest.Areas.First().id },
                    };
                    Singleton<SceneManager>.Instance.NextScene(SceneLabel.RiderEmblemCreate, true, TransitionEffect.EffectType.Wipe, tableInitParam);
                });
                this.leftButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("ITEM_EXCHANGE");
            }
            else
            {
                this.leftButton.onClick.AddListener(() => ShowWebview("webview/feature/rewardStep"));
                this.leftButtonText.text = Singleton<LocaleTextManager>.Instance.GetText("REWARD_LIST");
            }

            this.rightButton.onClick.AddListener(() => ShowWebview("webview/feature/manual"));
        }

        private void ShowWebview(string path)
        {
            if (this.feature == null)
            {
                Debug.LogError("feature is null.");
                return;
            }
            // The relative path takes the stored feature id as its feature_id query value.
            Singleton<SceneManager>.Instance.ShowWebviewRelativeUrl($"{path}?feature_id={this.feature.id}");
        }

        /// <summary>
        /// Driven by FeatureGcInfoPlate.SwitchMode, which shows the footer only in Common mode.
        /// </summary>
        public void SetFooterActive(bool isActive)
        {
            this.footer.SetActive(isActive);
        }
    }
}
