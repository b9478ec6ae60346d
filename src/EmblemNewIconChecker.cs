/// <summary>
/// Records which emblems have been viewed by storing their ids as strings in a saved ID set. Dummy
/// entries always count as viewed and are never stored, and Save writes only after Checked has
/// recorded a change.
/// </summary>
public class EmblemNewIconChecker
{
	public EmblemNewIconChecker()
	{}

	public void Load()
	{
		checker.Load(Util.UniqueIDChecker.SaveKey.EmblemNewClicked);
	}

	public void Save()
	{
		if(editFlag) {
			editFlag = false;
			checker.Save();
		}
	}

	public bool IsChecked(App.Model.UnitUpdate.EmblemEquip ee)
	{
		if (ee.IsDummy) return true;
		return checker.CheckIDExisted(ee.emblem.id.ToString());
	}

	public void Checked(App.Model.UnitUpdate.EmblemEquip ee)
	{
		if (ee.IsDummy) return;
		this.checker.AddID(ee.emblem.id.ToString(), false);
		editFlag = true;
	}

	private bool editFlag = false;
	private Util.UniqueIDChecker checker =
		new Util.UniqueIDChecker ();
}
