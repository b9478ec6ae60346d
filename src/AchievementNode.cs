/*
 * Fills one achievement row in a scroll list: the title, a one-line description, progress toward
 * the highest defined tier threshold, and the icon and reward of the tier the current value is
 * working toward. For daily or event achievements that are not yet complete, it also shows the
 * time left. The list calls UpdateNodeInner with each row's data, which passes it on to SetUp. The
 * detail popup calls SetUp directly on an embedded node. Tapping the optional detail button
 * reports the row as selected through SelectNode.
 */
using System;
using UI.Parts.Common;
using UnityEngine;
using UnityEngine.UI;

public class AchievementNode : ScrollListNode
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private Text progress;

    [SerializeField]
    private Image progressBar;

    [SerializeField]
    private Image complete;

    [SerializeField]
    private ScrollText description;

    [SerializeField]
    private Text rewardHead;

    [SerializeField]
    private ScrollText reward;

    [SerializeField]
    private Text date;

    [SerializeField]
    private Sprite iconComplete;

    [SerializeField]
    private Sprite iconGold;

    [SerializeField]
    private Sprite iconSilver;

    [SerializeField]
    private Sprite iconBronze;

    [SerializeField]
    private Sprite iconNone;

    [SerializeField]
    private Button openDetailButton;

    private void Awake()
    {
        // The detail button is optional in the prefab. RemoveAllListeners clears listeners added
        // from script before the selection handler is attached, so only this handler is added from
        // code.
        if (openDetailButton != null)
        {
            openDetailButton.onClick.RemoveAllListeners();
            openDetailButton.onClick.AddListener(() =>
            {
                SelectNode();
            });
        }
    }

    /// <summary>
    /// ノード view更新.
    /// </summary>
    /// <param name="data"></param>
    protected override void UpdateNodeInner(System.Object data)
    {
        // SetUp reads the model without a null check, so data is expected to be an
        // App.Model.Achievement; any other type arrives as null.
        SetUp(data as App.Model.Achievement);
    }

    private enum RewardType
    {
        Gold,
        Silver,
        Bronze,
        None,
    }


    private void SetIconSprite(Sprite sprite)
    {
        if (complete != null)
        {
            complete.sprite = sprite;
        }
    }

    public void SetUp(App.Model.Achievement achievementModel)
    {
        // タイトルテキスト
        title.text = achievementModel.title;

        if (description != null)
        {
            // Both the "#n" marker and real newlines become spaces, so the description scrolls as
            // a single line.
            description.SetTextWithAnimation(achievementModel.description.Replace("#n", " ").Replace("\n", " "));
        }

        //デイリー実績かどうか
        bool isDaily = achievementModel.IsDaily();
        // This can be cleared again below when the achievement is complete, which hides the
        // remaining-time label.
        bool isDailyAndEvent = isDaily || (achievementModel.is_event == 1);

        int value = achievementModel.value;
        //デフォルト値なし用に1は入れておく。
        int conditions = 1;
        // The target is the highest tier with a positive threshold, checked in the order gold,
        // silver, bronze. If no threshold is positive it stays 1, which also keeps the division
        // below from dividing by zero.
        if (achievementModel.gold_value > 0)
        {
            conditions = achievementModel.gold_value;
        }
        else if (achievementModel.silver_value > 0)
        {
            conditions = achievementModel.silver_value;
        }
        else if (achievementModel.bronze_value > 0)
        {
            conditions = achievementModel.bronze_value;
        }

        //達成度
        float proportion = Math.Min(1.0f, (float)value / conditions);

        //ローカライズデータ
        string strAchievementProgress = Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_PROGRESS");

        //プログレスバー
        progressBar.fillAmount = proportion;
        // Shows the value capped at the target and the whole percentage rounded down. Example:
        // bronze only at 4 with value 1 gives target 4, proportion 0.25 and the text with 1 and
        // "25". Value 9 caps the proportion at 1 and shows 4 and "100".
        progress.text = String.Format(strAchievementProgress, Math.Min(value, conditions), Math.Floor(proportion * 100).ToString());

        //報酬タイプを変えさせるためreward_type_flgを立てておく。
        RewardType reward_type = RewardType.None;

        // Picks the tier whose icon and reward are shown. With gold defined, reaching the silver
        // threshold shows gold, reaching bronze shows silver, and anything else shows bronze.
        // Example: bronze 10, silver 50, gold 100 and value 60 gives Gold; value 20 gives Silver.
        // With only bronze defined, the result is Bronze.
        if (achievementModel.gold_value > 0)
        {
            if (value >= achievementModel.silver_value)
            {
                reward_type = RewardType.Gold;
            }
            else if (value >= achievementModel.bronze_value)
            {
                reward_type = RewardType.Silver;
            }
            else
            {
                reward_type = RewardType.Bronze;
            }
        }
        else if (achievementModel.silver_value > 0)
        {
            if (value >= achievementModel.bronze_value)
            {
                reward_type = RewardType.Silver;
            }
            else
            {
                reward_type = RewardType.Bronze;
            }
        }
        else
        {
            reward_type = RewardType.Bronze;
        }

        //報酬内容
        App.IReceivable achieveReward = null;
        // Each tier sets its icon and builds the reward from that tier's own type, id and count.
        switch (reward_type)
        {
            case RewardType.Gold:
                SetIconSprite(iconGold);
                achieveReward = App.Receivable.Create(achievementModel.gold_reward.type, achievementModel.gold_reward.id, achievementModel.gold_reward.count);
                break;
            case RewardType.Silver:
                SetIconSprite(iconSilver);
                achieveReward = App.Receivable.Create(achievementModel.silver_reward.type, achievementModel.silver_reward.id, achievementModel.silver_reward.count);
                break;
            case RewardType.Bronze:
                SetIconSprite(iconBronze);
                achieveReward = App.Receivable.Create(achievementModel.bronze_reward.type, achievementModel.bronze_reward.id, achievementModel.bronze_reward.count);
                break;
        }

        //FillAmountが1なら完了マーク
        if (Mathf.Approximately(progressBar.fillAmount, 1))
        {
            // A full bar means the highest defined threshold is reached. The completion mark then
            // replaces the tier icon, and the remaining-time label is suppressed.
            SetIconSprite(iconComplete);
            isDailyAndEvent = false;
        }

        // The header and reward text are optional in the prefab and are updated only when a reward
        // was built.
        if (achieveReward != null)
        {
            if (rewardHead != null)
            {
                rewardHead.text = Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_REWARD_HEADDER_TEXT");
            }

            if (reward != null)
            {
                reward.SetTextWithAnimation(achieveReward.GetTitle());
            }
        }

        if (isDailyAndEvent)
        {
            date.gameObject.SetActive(true);
            // デイリー実績で次の受取日時を参照してくる。
            var nextDayHour = App.Data.Constant.GetIntValue("next_day_hour_threshold", 0);
            // The next reset is one day after the app-day start for now, plus the configured hour
            // offset; the offset is 0 when the constant is absent.
            var startTimeToday = App.Util.AppTime.AppDay(App.Util.AppTime.Now);
            var startTimeTomorrow = startTimeToday.Add(new TimeSpan(1, nextDayHour, 0, 0));
            // 実績イベントの終了日時までの残り時間
            var remainingTimeEvent = achievementModel.end_date - App.Util.AppTime.Now;
            // 次の日時を迎えるまでの残り時間
            var remainingTimeNextDay = startTimeTomorrow - App.Util.AppTime.Now;
            // Daily achievements show whichever comes first, the next reset or end_date;
            // event-only achievements always count down to end_date.
            var remaining = isDaily && remainingTimeNextDay.TotalMinutes < remainingTimeEvent.TotalMinutes ? remainingTimeNextDay : remainingTimeEvent;
            // Uses the coarsest useful unit: days and hours, then hours and minutes, then minutes
            // alone. Example: 1 h 5 min left gives the hours-minutes text with 1 and 5. Thirty
            // seconds left shows 1 minute, and so does an end that has already passed, because
            // Max(1, ...) floors the count.
            if (remaining.Days > 0)
            {
                date.text = String.Format(Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_DATE_DH"), remaining.Days, remaining.Hours);
            }
            else if (remaining.Hours > 0)
            {
                date.text = String.Format(Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_DATE_HM"), remaining.Hours, remaining.Minutes);
            }
            else
            {
                date.text = String.Format(Singleton<LocaleTextManager>.Instance.GetText("ACHIEVEMENT_DATE_M"), Mathf.Max(1, remaining.Minutes));
            }
        }
        else
        {
            date.gameObject.SetActive(false);
        }
    }
}
