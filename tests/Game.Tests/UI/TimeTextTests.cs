using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// TimeText (src/TimeText.cs): a remaining-time label split into a minute and a second Text. Its
// Awake shows 00:00; SetData stores a time that UpdateView shows as zero-padded whole minutes and
// seconds, and GetTime reads the shown seconds back.
public class TimeTextTests
{
    public TimeTextTests() { EngineLoop.Reset(); }

    static void SetSerialized(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void ShowsTheStoredTimeAsPaddedMinutesAndSecondsOnUpdateView()
    {
        var root = new GameObject("Timer", typeof(RectTransform));
        root.SetActive(false);
        var minute = new GameObject("Minute", typeof(RectTransform)).AddComponent<Text>();
        var second = new GameObject("Second", typeof(RectTransform)).AddComponent<Text>();
        minute.transform.SetParent(root.transform);
        second.transform.SetParent(root.transform);
        var timer = root.AddComponent<TimeText>();
        SetSerialized(timer, "textMinute", minute);
        SetSerialized(timer, "textSecond", second);
        root.SetActive(true);
        Assert.Equal("00", minute.text);
        Assert.Equal("00", second.text);

        timer.SetData(125.7f);
        Assert.Equal("00", minute.text);
        timer.UpdateView();

        Assert.Equal("02", minute.text);
        Assert.Equal("05", second.text);
        Assert.Equal(125, timer.GetTime());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
