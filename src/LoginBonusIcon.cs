/*
 * Fills one login bonus calendar cell from a LoginBonusRewards entry. Initialize derives two flags
 * from the entry and then styles the frame and labels, toggles the highlight effects and shake
 * animation, and shows the received marker. Last, it hands the first reward to a receivable that
 * draws itself into the icon. The silver and gold fields are alternative sets: only the set
 * matching the last-day flag is written, and only its frame is shown.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Effect;
using UnityEngine;
using UnityEngine.UI;
using UI.Parts.Common.Icon;

public class LoginBonusIcon : MonoBehaviour
{
	[SerializeField]
	private Text dayLabelSilver;

	[SerializeField]
	private Text dayLabelGold;

	[SerializeField]
	private Text dayStepSilver;

	[SerializeField]
	private Text dayStepGold;

	[SerializeField]
	private Text dayRewardSilver;

	[SerializeField]
	private Text dayRewardGold;

	[SerializeField]
	private GameObject silverFrame;

	[SerializeField]
	private GameObject goldFrame;

	[SerializeField]
	private List<GameObject> effects;

	[SerializeField]
	private MeshAnime shakeAnime;

	[SerializeField]
	private IconBase iconBase;

	[SerializeField]
	private GameObject getIcon;

	[SerializeField]
	private MeshAnime getIconAnime;
	
	public void Initialize(App.Model.LoginBonusRewards rewards, int todayNum, bool isLastDayBonus, string stepText)
	{
		// The is_received flag alone drives the effects, the shake and the marker animation;
		// combined with IsOld it decides whether the marker is shown at all.
		var isToday = rewards.is_received;
		var isReceived = rewards.IsOld(todayNum);

		var r = rewards.GetRewardCount(0);
		
        ChangeFrameContent(isLastDayBonus, rewards.login_num, stepText, r);
        ShowEffectAndAnimation(isToday);
        ShowGetIcon(isReceived || isToday, isToday);

        // When there is no first reward, the icon is left as it was.
        var reward = rewards.GetReward(0);
        if (reward != null)
        {
            var receivable = App.Receivable.Create(reward);
            receivable.SetIcon(iconBase);
        }
	}

	// カレンダー枠の内容変更
	private void ChangeFrameContent(bool isLastDay, int getDay, string stepText, int rewardCount)
	{
		var dayLabel = isLastDay ? dayLabelGold : dayLabelSilver;
		var dayStep = isLastDay ? dayStepGold : dayStepSilver;
		var dayReward = isLastDay ? dayRewardGold : dayRewardSilver;
		
		silverFrame.SetActive(!isLastDay);
		goldFrame.SetActive(isLastDay);

		// 「30」を表示
		dayLabel.text = getDay.ToString();

		stepText = (stepText != null ? stepText : string.Empty);
		// A step text ending in the token, matched case-insensitively, moves the step label to
		// first place among its siblings; for "Day [num]" the label moves and then shows "Day ".
		if (Regex.IsMatch(stepText, @"\[num\]$", RegexOptions.IgnoreCase))
        {
            dayStep.rectTransform.SetAsFirstSibling();
        }

		// "[num]"を消して「日目」を入れる
		stepText = stepText.Replace("[num]", string.Empty);
		dayStep.text = stepText;

		// A count of 3 shows "x3"; a count of zero or less empties and hides the label.
		var hasReward = rewardCount > 0;
		dayReward.text = hasReward ? string.Format("x{0}", rewardCount.ToString()) : string.Empty;
		dayReward.gameObject.SetActive(hasReward);
	}

    
    // 光と、ぐらぐらのエフェクト
    private void ShowEffectAndAnimation(bool isTodayBonus)
    {
        shakeAnime.animationFlg = isTodayBonus;
        shakeAnime.ResetStatus();
        foreach (var effect in effects)
        {
            effect.SetActive(isTodayBonus);
        }
    }

    // 取得済みを示すアイコンのアニメーション
    private void ShowGetIcon(bool isShow, bool isNew)
    {
        if (getIcon != null && getIconAnime != null)
        {
            getIcon.SetActive(isShow);
            getIconAnime.enabled = isNew;
        }
    }
}
