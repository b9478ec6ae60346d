/*
 * Shows the remaining time as HH:MM:SS and sets 00:00:00 when the countdown finishes.
 */
using UnityEngine;
using App.View.Common;
using Timer = App.Util.Timer;

public class HMSFormatTimer : TimerBase
{
    protected override void UpdateTimer(Timer timer)
    {
        label.text = StringUtil.SecondToHMSFormatString(timer.remainTime);
    }

    protected override void FinishTimer()
    {
        label.text = StringUtil.SecondToHMSFormatString(0);
    }
}
