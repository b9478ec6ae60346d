using System.Linq;
using UnityEngine;
using Xunit;

// foolishAttack (src/foolishAttack.cs): its Update starts the ActingFool coroutine, which triggers the
// rider's attack, 0.9 s later the enemy's hit with an effect at the socket, then pauses 2-4 s and repeats.
public class FoolishAttackTests
{
    public FoolishAttackTests() { EngineLoop.Reset(); }

    /// <summary>
    /// Rounds up, so part of a frame counts as a whole frame.
    /// </summary>
    static int Frames(float seconds) { return Mathf.CeilToInt(seconds / EngineLoop.FrameSeconds); }

    [Fact]
    public void AttackThenHitWithEffectAtTheSocketThenRepeatsAfterThePause()
    {
        var rider = new GameObject("rider").AddComponent<Animator>();
        var enemy = new GameObject("enemy").AddComponent<Animator>();
        var effect = new GameObject("effect").transform;
        var socket = new GameObject("socket").transform;
        socket.position = new Vector3(1f, 2f, 3f);
        var fool = new GameObject("fool").AddComponent<foolishAttack>();
        fool.rider = rider;
        fool.enemy = enemy;
        fool.effect = effect;
        fool.socket = socket;
        // Instantiate adds a (Clone) suffix to each copy of the effect, so this returns the
        // effects spawned so far.
        System.Func<Transform[]> clones = () => EngineLoop.GameObjects.Where(g => g.name == "effect(Clone)").Select(g => g.transform).ToArray();

        EngineLoop.Step();
        Assert.True(rider.GetBool("attack"));
        Assert.False(enemy.GetBool("hit"));

        EngineLoop.Run(Frames(0.9f) - 2);
        Assert.False(enemy.GetBool("hit"));
        Assert.Empty(clones());

        EngineLoop.Run(2);
        Assert.True(enemy.GetBool("hit"));
        var sfx = Assert.Single(clones());
        Assert.Equal(new Vector3(1f, 2f, 3f), sfx.position);

        EngineLoop.Run(Frames(2f) - 2);
        Assert.Single(clones());
        // Added to the previous run, this reaches Frames(4.9) + 2 frames past the hit. That covers
        // the longest 4 s pause plus the 0.9 s to the next hit, so a second effect must have
        // spawned.
        EngineLoop.Run(Frames(2f + 0.9f) + 4);
        Assert.Equal(2, clones().Length);
    }
}
