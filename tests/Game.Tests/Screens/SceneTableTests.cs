using System;
using System.Linq;
using App;
using UnityEngine;
using Xunit;

// SceneTable (src/SceneTable.cs): each screen label gives the package SceneManager opens (the prefab
// Prefab/UI/Package/<name> and its "<name>Package" component), the Unity scene, the loaders run
// before the screen opens, and the menu and music settings.
public class SceneTableTests
{
    public SceneTableTests() { EngineLoop.Reset(); }

    [Theory]
    [InlineData(SceneLabel.Title, "Title", "Title", null, null)]
    [InlineData(SceneLabel.MyPage, "MyPage", "MainMenu", typeof(MyPageBatchAssetDownloader), typeof(MyPageBatchAssetLoader))]
    [InlineData(SceneLabel.QuestSelect, "QuestSelect", "MainMenu", null, typeof(QuestSelectBatchAssetLoader))]
    [InlineData(SceneLabel.GashaBoxPlay, "GashaBoxPlay", "MainMenu", null, typeof(GashaPlayBatchAssetLoader))]
    [InlineData(SceneLabel.LoadAll, "LoadAll", "Title", typeof(LoadAllBatchAssetDownloader), null)]
    [InlineData(SceneLabel.Battle, "Battle", "BattleMain", null, typeof(BattleBatchAssetLoader))]
    [InlineData(SceneLabel.BattleDebug, "Battle", "BattleResource", null, null)]
    [InlineData(SceneLabel.RiderEmblemEquip, "UnitEmblemEquip", "MainMenu", null, null)]
    public void LabelGivesItsPackageSceneAndLoaders(SceneLabel label, string package, string unityScene, Type predownload, Type preload)
    {
        var data = SceneTable.GetSceneData(label);

        Assert.Equal(package, SceneTable.GetPackageName(label));
        Assert.Equal(unityScene, SceneTable.GetUnitySceneName(label));
        Assert.Equal(predownload, data.predownloadScript);
        Assert.Equal(preload, data.preloadScript);
    }

    [Fact]
    public void MenuScreensShowTheMenusAndPlayTheirMusic()
    {
        var myPage = SceneTable.GetSceneData(SceneLabel.MyPage);
        var feature = SceneTable.GetSceneData(SceneLabel.Feature);
        var play = SceneTable.GetSceneData(SceneLabel.RiderPowerupPlay);

        Assert.True(myPage.isHeaderMenu && myPage.isFooterMenu);
        Assert.Equal("BGM0002", myPage.bgm);
        Assert.Equal("Mypage_CP", SceneTable.GetBackGroundFileName(SceneLabel.MyPage));
        Assert.True(feature.isHeaderMenu);
        Assert.False(feature.isFooterMenu);
        Assert.False(play.isHeaderMenu || play.isFooterMenu);
        Assert.Null(play.bgm);
    }

    // SceneManager adds the component by the package's name when the prefab lacks it, and Unity
    // matches a component by its class name; a label whose name has no package class cannot open.
    // GachaResult and Result have no screen: nothing opens GachaExpress, the only way to GachaResult.
    [Fact]
    public void EveryOpenedLabelNamesAPackageClass()
    {
        var packages = typeof(SceneTable).Assembly.GetTypes()
            .Where(t => typeof(PackageBase).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => t.Name)
            .ToList();
        var labels = Enum.GetValues(typeof(SceneLabel)).Cast<SceneLabel>()
            .Where(l => l != SceneLabel.None && l != SceneLabel.GachaResult && l != SceneLabel.Result)
            .Where(l => SceneTable.GetSceneData(l) != null);

        foreach (var label in labels)
        {
            Assert.True(packages.Contains(SceneTable.GetPackageName(label) + "Package"), label.ToString());
        }
    }

    [Fact]
    public void LabelsOutsideTheTableGiveNothing()
    {
        Assert.Null(SceneTable.GetSceneData(SceneLabel.PatrolStart));
        Assert.Null(SceneTable.GetPackageName(SceneLabel.PatrolStart));
        Assert.Null(SceneTable.GetUnitySceneName(SceneLabel.Guild));
        Assert.Equal(string.Empty, SceneTable.GetPackageName(SceneLabel.None));
    }

    [Fact]
    public void LabelNamesMatchExactly()
    {
        Assert.Equal(SceneLabel.Rider, SceneTable.GetUnitySceneLabel("Rider"));
        Assert.Equal(SceneLabel.None, SceneTable.GetUnitySceneLabel("rider"));
        Assert.Equal(SceneLabel.None, SceneTable.GetUnitySceneLabel("PatrolStart"));
    }
}
