/*
 * Shows the remaining seconds as hours, minutes and seconds through a composite format string set
 * in the inspector or by SetFormat.
 */
using UnityEngine;
using App.View.Common;
using UnityEngine.UI;
using App.Util;

/// <summary>
/// 将来タイマー(時:分:秒)
/// ○○後に終了！
/// </summary>
public class FeatureTimer : TimerBase
{
    [SerializeField]
    private string format;

    public void SetFormat(string format)
    {
        this.format = format;
    }

    protected override void UpdateTimer(Timer timer)
    {
        var remain = timer.remainTime;
        // 3725 seconds gives h 1, m 125 / 60 = 2 and s 125 % 60 = 5, passed as format arguments 0,
        // 1 and 2.
        var h = remain / 3600;
        var m = (remain % 3600) / 60;
        var s = (remain % 3600) % 60;
        this.label.text = string.Format(format, h, m, s);
    }

    protected override void FinishTimer()
    {
    }
}
