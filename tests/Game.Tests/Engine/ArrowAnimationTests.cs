using System.Collections.Generic;
using System.Linq;
using UI.Module.Tutorial;
using UnityEngine;
using Xunit;

// ArrowAnimation (src/UI/Module/Tutorial/ArrowAnimation.cs): Awake records the rest position, Start
// begins the bounce unless script-controlled, its coroutine waits 0.1 s and then ping-pongs the arrow
// between the rest x and rest x + moveRangePosX; StopAnimation snaps it back.
public class ArrowAnimationTests
{
    public ArrowAnimationTests() { EngineLoop.Reset(); }

    static ArrowAnimation Make(bool scriptControl)
    {
        var go = new GameObject("arrow", typeof(RectTransform));
        ((RectTransform)go.transform).anchoredPosition = new Vector2(100f, 50f);
        var arrow = go.AddComponent<ArrowAnimation>();
        // The flag is set before any Step, so Start already sees it on the first frame.
        arrow.isScriptControl = scriptControl;
        return arrow;
    }

    static Vector2 Pos(ArrowAnimation a) { return ((RectTransform)a.transform).anchoredPosition; }

    [Fact]
    public void BouncesBetweenRestAndRangeAfterTheDelayAndSnapsBackOnStop()
    {
        var arrow = Make(false);
        var xs = new List<float>();
        for (int i = 0; i < 120; i++) { EngineLoop.Step(); xs.Add(Pos(arrow).x); }
        Assert.True(arrow.isAnimation);
        // These first samples fall inside the 0.1 s wait, so x stays at the rest value of 100.
        Assert.All(xs.Take(6), x => Assert.Equal(100f, x));
        Assert.InRange(xs.Max(), 119.5f, 120.001f);
        Assert.All(xs, x => Assert.InRange(x, 99.999f, 120.001f));
        Assert.Equal(50f, Pos(arrow).y);

        arrow.StopAnimation();
        EngineLoop.Run(30);
        Assert.Equal(new Vector2(100f, 50f), Pos(arrow));
        Assert.False(arrow.isAnimation);
    }

    [Fact]
    public void AScriptControlledArrowWaitsForStartAnimation()
    {
        var arrow = Make(true);
        EngineLoop.Run(60);
        Assert.False(arrow.isAnimation);
        Assert.Equal(new Vector2(100f, 50f), Pos(arrow));

        arrow.StartAnimation(ArrowAnimation.MoveDirection.Left);
        var xs = new List<float>();
        for (int i = 0; i < 60; i++) { EngineLoop.Step(); xs.Add(Pos(arrow).x); }
        // Left bounces the other way: x falls to about 80, which is the rest x less the same
        // 20-unit range.
        Assert.InRange(xs.Min(), 79.999f, 80.5f);
    }
}
