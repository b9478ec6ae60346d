/*
 * Shows the remaining time through locale format strings for hours, minutes and seconds, loaded
 * the first time the label is drawn.
 */
using UnityEngine;
using Timer = App.Util.Timer;
using App.View.Common;

/// <summary>
/// ○時間[{0}]分[{1}]秒[{2}]後に終了します.
/// 文字列にフォーマットをかけてくれる。hourFormatの文字列に数字を置いてああげればいい感じに
/// </summary>
public class StringFormatTimer : TimerBase
{
    /// <summary>
    /// フォーマットを初期化済みか
    /// </summary>
    private bool isFormatInitialized = false;

    /// <summary>
    /// Keys are looked up through LocaleTextManager, and the fetched texts replace the default
    /// single-placeholder formats.
    /// </summary>
    [SerializeField]
    protected string formatKeyHour = "TIMER_HOUR";
    [SerializeField]
    protected string formatKeyMin = "TIMER_MIN";
    [SerializeField]
    protected string formatKeySec = "TIMER_SEC";
    [SerializeField]
    protected string formatKeyFinish = "TIMER_SEC";
    private string formatHour = "{0}";
    private string formatMin = "{0}";
    private string formatSec = "{0}";
    private string formatFinish = "{0}";

    protected override void UpdateTimer(Timer timer)
    {
        // Lazy loading means LocaleTextManager is first used on a redraw; TimerBase redraws before
        // calling FinishTimer, so formatFinish is loaded by the time it is used.
        InitFormat();
        label.text = StringUtil.SecondToFormatString(timer.remainTime, formatHour, formatMin, formatSec);
    }

    private void InitFormat()
    {
        if (isFormatInitialized)
        {
            return;
        }

        formatHour = LocaleTextManager.Instance.GetText(formatKeyHour);
        formatMin = LocaleTextManager.Instance.GetText(formatKeyMin);
        formatSec = LocaleTextManager.Instance.GetText(formatKeySec);
        formatFinish = LocaleTextManager.Instance.GetText(formatKeyFinish);

        isFormatInitialized = true;
    }

    protected override void FinishTimer()
    {
        // Fills the first placeholder of the finish text with 0.
        label.text = string.Format( formatFinish, 0 );
    }
}
