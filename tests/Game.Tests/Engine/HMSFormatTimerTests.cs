using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// HMSFormatTimer over TimerBase (src/App/View/Common/TimerBase.cs): with playAtStart, Start initializes
// and plays the timer; its UpdateRoutine coroutine redraws the label each time the remaining whole
// seconds change, draws 00:00:00 at the end and calls the completion callback once.
public class HMSFormatTimerTests
{
    public HMSFormatTimerTests() { EngineLoop.Reset(); }

    static void SetField(object target, string name, object value)
    {
        typeof(App.View.Common.TimerBase).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static (HMSFormatTimer timer, Text label) Make(int seconds, bool playAtStart)
    {
        var label = new GameObject("label", typeof(RectTransform)).AddComponent<Text>();
        var timer = new GameObject("timer").AddComponent<HMSFormatTimer>();
        SetField(timer, "label", label);
        SetField(timer, "time", seconds);
        SetField(timer, "playAtStart", playAtStart);
        return (timer, label);
    }

    [Fact]
    public void CountsDownOnTheLabelFromStartAndFinishesOnce()
    {
        var (timer, label) = Make(3, true);
        int finished = 0;

        EngineLoop.Step();
        Assert.True(timer.IsPlaying());
        Assert.Equal("00:00:03", label.text);
        timer.PlayCallback(() => finished++);   // already playing: only the callback is set

        EngineLoop.Run(60);
        Assert.Equal("00:00:02", label.text);
        Assert.True(EngineLoop.RunUntil(() => timer.IsFinished(), 200));
        EngineLoop.Run(5);

        Assert.Equal("00:00:00", label.text);
        Assert.False(timer.IsPlaying());
        Assert.Equal(1, finished);
    }

    [Fact]
    public void StopKeepsTheRemainingTimeAndSkipsTheCallback()
    {
        var (timer, label) = Make(0, false);
        int finished = 0;
        timer.Initialize(2);
        EngineLoop.Step();
        Assert.False(timer.IsPlaying());

        timer.PlayCallback(() => finished++);
        EngineLoop.Run(30);
        timer.Stop();
        EngineLoop.Run(300);

        Assert.Equal(2, timer.Timer().remainTime);
        Assert.Equal("00:00:02", label.text);
        Assert.Equal(0, finished);
    }
}
