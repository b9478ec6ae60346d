using System.IO;
using BattleScene.Logic;
using UnityEngine;
using Xunit;

// BattleSaveDataController (src/BattleScene/Logic/BattleSaveDataController.cs): the battle state is
// written into a BattleSaveData, which goes to temp.dat under persistentDataPath as JSON
// (Serialize) encrypted with the controller's cipher key; Load decrypts and parses it back
// (Deserialize) and refuses a file that does not decrypt and parse. The cipher key is left as
// the placeholder the source carries, so these tests take the data through the controller's
// own JSON format and through its file check, not through a decryption.
public class BattleSaveDataControllerTests : System.IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "battle-save-" + System.Guid.NewGuid().ToString("N"));

    public BattleSaveDataControllerTests() { EngineLoop.Reset(root); }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    static bool Load(BattleSaveDataController controller)
    {
        bool done = false;
        controller.StartCoroutine(LoadThenMark(controller, () => done = true));
        return EngineLoop.RunUntil(() => done, 60);
    }

    static System.Collections.IEnumerator LoadThenMark(BattleSaveDataController controller, System.Action mark)
    {
        yield return controller.Load();
        mark();
    }

    [Fact]
    public void BattleStateWrittenToSaveDataIsReadBackIntoANewBattle()
    {
        var controller = Singleton<BattleSaveDataController>.Instance;
        var state = Singleton<BattleUserState>.Instance;
        state.DropGold = 3;
        state.RiderDefeatCount = 2;
        state.SetUseComboCount(7);
        state.SetUseComboCount(7);
        state.SetUseComboCount(9);

        var data = new BattleSaveData();
        state.Write(data);
        controller.WriteBattle(data, new App.Model.Battle { id = 31 });
        data.battleInfo.currentRoundNum = 2;
        data.SetCharacterSpecialSkillPoint(1001, 40f);
        string json = controller.Serialize(data);

        EngineLoop.Reset(root);
        controller = Singleton<BattleSaveDataController>.Instance;
        var read = controller.Deserialize<BattleSaveData>(json);
        var restored = Singleton<BattleUserState>.Instance;
        Assert.Equal(0, restored.DropGold);
        restored.Read(read);

        Assert.Equal(3, restored.DropGold);
        Assert.Equal(2, restored.RiderDefeatCount);
        Assert.Equal(new[] { 7, 9 }, restored.GetUseComboIds());
        Assert.Equal(new[] { 2, 1 }, restored.GetUseComboCounts());
        Assert.Equal(31, controller.ReadBattle(read).id);
        Assert.False(read.IsFirstRound());
        Assert.Equal(40f, read.charInfoList.Find(c => c.unitId == 1001).specialSkillPoint);
    }

    [Fact]
    public void SaveFileThatDoesNotDecryptIsNotLoaded()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "temp.dat"), "not a battle save");
        var controller = Singleton<BattleSaveDataController>.Instance;

        Assert.True(Load(controller));

        Assert.True(controller.IsExists());
        Assert.False(controller.IsLoaded());
        Assert.False(controller.IsAbortedFile());
        Assert.Equal(0, PlayerPrefs.GetInt("BattleSaveCount"));
    }
}
