using Effect;
using UnityEngine;
using Xunit;

// MaterialUVAnime (src/Effect/MaterialUVAnime.cs): Start hands the target renderers a copy of the
// material; Update moves the copy's _MainTex offset along the U/V curves once startTime has passed.
public class MaterialUVAnimeTests
{
    public MaterialUVAnimeTests() { EngineLoop.Reset(); }

    static (MaterialUVAnime anime, MeshRenderer renderer, Material material) Make(bool withTexture)
    {
        var material = new Material(Shader.Find("Unlit/Texture"));
        if (withTexture) material.SetTexture("_MainTex", new Texture2D(2, 2));
        var renderer = new GameObject("target").AddComponent<MeshRenderer>();
        var anime = new GameObject("anime").AddComponent<MaterialUVAnime>();
        anime.material = material;
        anime.targetObjects = new[] { renderer.gameObject };
        anime.startTime = 0.5f;
        anime.animeTime = 1f;
        anime.U = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        anime.V = AnimationCurve.Constant(0f, 1f, 0.25f);
        anime.EndMode = MaterialUVAnime.Mode.Loop;
        return (anime, renderer, material);
    }

    [Fact]
    public void OffsetFollowsTheCurvesAfterTheStartDelayAndLoopsWithoutTheDelay()
    {
        var (anime, renderer, material) = Make(true);

        EngineLoop.Step();
        var copy = renderer.sharedMaterial;
        Assert.NotNull(copy);
        Assert.NotSame(material, copy);
        Assert.Equal(Vector2.zero, copy.GetTextureOffset("_MainTex"));

        EngineLoop.Run(59);                       // 1.0 s: half of animeTime after the 0.5 s delay
        var offset = copy.GetTextureOffset("_MainTex");
        Assert.Equal(0.5f, offset.x, 3);
        Assert.Equal(0.25f, offset.y, 3);
        Assert.Equal(Vector2.zero, material.GetTextureOffset("_MainTex"));

        EngineLoop.Run(31);                       // 1.517 s: past the end, the loop restarts at the overshoot
        Assert.Equal(1f / 60f, copy.GetTextureOffset("_MainTex").x, 3);
        EngineLoop.Run(30);                       // 0.5 s after the restart: later loops have no start delay
        Assert.Equal(0.5f, copy.GetTextureOffset("_MainTex").x, 3);
    }

    [Fact]
    public void AMaterialWithoutTextureTurnsTheComponentOff()
    {
        var (anime, renderer, _) = Make(false);

        EngineLoop.Run(3);

        Assert.False(anime.enabled);
        Assert.Null(renderer.sharedMaterial);
    }
}
