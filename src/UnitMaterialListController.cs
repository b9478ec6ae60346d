/// <summary>
/// Generic list controller fixed to UnitMaterial entries, with nothing added.
/// </summary>
public class UnitMaterialListController : ListController<App.Model.UnitUpdate.UnitMaterial>
{
}
