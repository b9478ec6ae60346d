using App.Model;
using BattleScene.Logic;

// Master rows a battle reads before anything else: the user level's summon table and the battle
// constants, from which BattleUserState's constant part is built as the battle start does.
static class BattleMasterData
{
    public static Constant IntConstant(string key, int value)
    {
        return new Constant
        {
            key = key, value = value.ToString(), type = Constant.TypeInt,
            start_date = "2000-01-01 00:00:00", end_date = "2099-12-31 23:59:59",
            start_time = "00:00:00", end_time = "23:59:59", status = "USE",
        };
    }

    public static void SetupBattleConstant(params Constant[] constants)
    {
        App.Data.Level.InitFromArray(new[] { new Level { level = 1, summon_id = 1 } });
        App.Data.Summon.InitFromArray(new[] { new Summon { id = 1, level = 1, cost = 10, max_point = 100 } });
        App.Data.Constant.InitFromArray(constants);
        Singleton<BattleUserState>.Instance.Constant = new BattleUserStateConstant(
            new User { level = 1 }, new Stage(), new App.Model.Battle(), 1, null, null, 0, null, null);
    }
}
