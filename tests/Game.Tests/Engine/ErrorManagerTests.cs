/*
 * Queues ErrorHandleRequests that wrap small logging coroutines on the ErrorManager singleton and
 * then steps the frame loop. The tests check that queued requests run strictly one after another
 * and that the manager outlives a scene load. They also check that Clear drops only the requests
 * not yet shown.
 */
using System.Collections;
using System.Collections.Generic;
using App.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// ErrorManager (src/App/Core/ErrorManager.cs) driven through the engine stand-in's frame loop.
public class ErrorManagerTests
{
    public ErrorManagerTests() { EngineLoop.Reset(); }

    /// <summary>
    /// Logs a start line and an end line around the given number of empty frames, so two requests
    /// running at once would mix their lines in the log.
    /// </summary>
    static IEnumerator Routine(List<string> log, string name, int frames)
    {
        log.Add(name + " start");
        for (int i = 0; i < frames; i++) yield return null;
        log.Add(name + " end");
    }

    [Fact]
    public void ShowsQueuedRoutinesOneAtATimeAndKeepsThemAcrossASceneLoad()
    {
        var manager = ErrorManager.Instance;
        var log = new List<string>();
        var first = new ErrorHandleRequest(Routine(log, "first", 5));
        var second = new ErrorHandleRequest(Routine(log, "second", 1));
        manager.queue.Enqueue(first);
        manager.queue.Enqueue(second);
        // Started before any frame runs, so the load happens during the same frames in which the
        // queue is worked off.
        var load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Title");

        Assert.True(EngineLoop.RunUntil(() => second.isDone, 100));

        Assert.Equal(new[] { "first start", "first end", "second start", "second end" }, log);
        Assert.True(load.isDone);
        Assert.Equal("Title", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(manager != null);
        Assert.Same(manager, ErrorManager.Instance);
    }

    [Fact]
    public void ClearDisposesOnlyTheQueuedRequestsWhileTheShowingOneRunsToItsEnd()
    {
        var manager = ErrorManager.Instance;
        var log = new List<string>();
        var showing = new ErrorHandleRequest(Routine(log, "showing", 3));
        var waiting = new ErrorHandleRequest(Routine(log, "waiting", 1));
        manager.queue.Enqueue(showing);
        manager.queue.Enqueue(waiting);
        // One frame lets the manager take the first request and start showing it, which leaves the
        // second request queued for Clear.
        EngineLoop.Step();

        manager.Clear();

        Assert.True(waiting.isDone && waiting.isDispose);
        Assert.False(showing.isDone);
        Assert.True(EngineLoop.RunUntil(() => showing.isDone, 100));
        Assert.False(showing.isDispose);
        Assert.Equal(new[] { "showing start", "showing end" }, log);
    }
}
