/// <summary>
/// 消費素材を表示するリストのコントローラー
/// </summary>
public class ConsumeListController : ListController<App.Model.UnitUpdate.ConsumeMaterial>
{
}
