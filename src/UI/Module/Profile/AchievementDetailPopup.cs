/*
 * Achievement detail popup. It shows the achievement row through an embedded AchievementNode and,
 * for each of bronze, silver and gold, the threshold, the reward, and a text colour marking
 * whether that tier is still to be reached. Initialize caches each tier's Text components and the
 * no-data string, so it must run before UpdateView. The window slides in from animationStartPos.
 * When hiding finishes, the popup destroys its own GameObject, so each display uses a fresh
 * instance.
 */
using System.Collections;
using App.Model;
using UI.Module.Common.Popup;
using UI.Parts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Profile
{
    public class AchievementDetailPopup : PopupBase
    {
        public enum Keys
        {
            Data
        }

        [SerializeField]
        private AchievementNode achievement;

        [Space(10f)]
        [SerializeField]
        private GameObject bronzeDataParent;

        [SerializeField]
        private Text bronzeConditions;

        [SerializeField]
        private ScrollText bronzeReward;

        [Space(5f)]
        [SerializeField]
        private GameObject silverDataParent;

        [SerializeField]
        private Text silverConditions;

        [SerializeField]
        private ScrollText silverReward;

        [Space(5f)]
        [SerializeField]
        private GameObject goldDataParent;

        [SerializeField]
        private Text goldConditions;

        [SerializeField]
        private ScrollText goldReward;

        /// <summary>
        /// Filled in Initialize with the Text components under the matching tier parent, so
        /// SetTextsColor can recolour a whole tier at once.
        /// </summary>
        private Text[] bronzDataTexts;
        private Text[] silverDataTexts;
        private Text[] goldDataTexts;
        private string noDataText;

        [Space(10f)]
        [SerializeField]
        private Color achievedOrBlankTextColor = Color.grey;

        [SerializeField]
        private Color notAchievedTextColor = Color.white;

        public override void Initialize()
        {
            base.Initialize();
            HideFinishCallBack = new ModuleBase.CallbackEvent(OnHideFinishCallBack);
            bronzDataTexts = bronzeDataParent.GetComponentsInChildren<Text>();
            silverDataTexts = silverDataParent.GetComponentsInChildren<Text>();
            goldDataTexts = goldDataParent.GetComponentsInChildren<Text>();
            noDataText = Singleton<LocaleTextManager>.Instance.GetText("NO_DATA_TEXT");
        }
        protected override void OnStartShow()
        {
            base.OnStartShow();
            // Restores the original window size before each show.
            contentTopRect.sizeDelta = originWindowSize;
        }

        protected override IEnumerator ShowAnimation()
        {
            // Places the content at the start position, then tweens it to the original position
            // over 0.3 s. The wait matches the tween, so the show counts as finished only after
            // the window lands.
            base.contentTop.transform.localPosition = new Vector3(animationStartPos.x, animationStartPos.y, contentTop.transform.localPosition.z);
            iTween.MoveTo(base.contentTop, iTween.Hash("x", originWindowPos.x, "y", originWindowPos.y, "time", 0.3f, "isAnchors", true));
            yield return new WaitForSeconds(0.3f);
        }

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);
            // Keys.Data must hold an Achievement, since it is read without a null check. A
            // threshold of zero or less counts as undefined: it shows the no-data text and uses
            // the achieved-or-blank colour. A tier uses notAchievedTextColor only when its
            // threshold is positive and value is below it. Example: bronze 10 with value 5 uses
            // the not-achieved colour, while value 10, or bronze 0, uses the achieved-or-blank
            // colour.
            Achievement achievement = datas[Keys.Data] as Achievement;
            // 実績情報をセット
            this.achievement.SetUp(achievement);
            // ブロンズ報酬条件
            bronzeConditions.text = achievement.bronze_value <= 0 ? noDataText : achievement.bronze_value.ToString();
            // ブロンズ報酬
            SetRewardText(bronzeReward, achievement.bronze_reward);
            // ブロンズ報酬条件項目の色をセット
            SetTextsColor(bronzDataTexts, achievement.bronze_value > 0 && achievement.value < achievement.bronze_value ? notAchievedTextColor : achievedOrBlankTextColor);

            // シルバー報酬条件
            silverConditions.text = achievement.silver_value <= 0 ? noDataText : achievement.silver_value.ToString();
            // シルバー報酬
            SetRewardText(silverReward, achievement.silver_reward);
            // シルバー報酬条件項目の色をセット
            SetTextsColor(silverDataTexts, achievement.silver_value > 0 && achievement.value < achievement.silver_value ? notAchievedTextColor : achievedOrBlankTextColor);

            // ゴールド報酬条件
            goldConditions.text = achievement.gold_value <= 0 ? noDataText : achievement.gold_value.ToString();
            // ゴールド報酬
            SetRewardText(goldReward, achievement.gold_reward);
            // ゴールド報酬条件項目の色をセット
            SetTextsColor(goldDataTexts, achievement.gold_value > 0 && achievement.value < achievement.gold_value ? notAchievedTextColor : achievedOrBlankTextColor);
        }

        private void SetRewardText(ScrollText rewardText, Reward reward)
        {
            // A missing reward shows the no-data text without animation.
            if (reward != null)
            {
                rewardText.SetTextWithAnimation(App.Receivable.Create(reward.type, reward.id, reward.count).GetTitle());
            }
            else
            {
                rewardText.SetText(noDataText);
            }
        }

        private void SetTextsColor(Text[] texts, Color setColor)
        {
            foreach (Text text in texts)
            {
                text.color = setColor;
            }
        }

        private void OnHideFinishCallBack()
        {
            Destroy(gameObject);
        }
    }
}
