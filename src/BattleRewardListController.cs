using App.Model;
using UI.Module.Battle;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 戦闘報酬一覧リストのコントローラ
/// </summary>
public class BattleRewardListController : ListController<BattleReward>{
}
