/*
 * Scroll list cell for one owned emblem that shows its icon, level and capped count, plus a new
 * badge unless the controller's checker has recorded the emblem. SetController must run before any
 * data update, and the button forwards clicks to SelectNode.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using App.Model.UnitUpdate;

public class OwnedEmblemListNode : ScrollListNode
{
	[SerializeField]
	private Button						button;
	[SerializeField]
	private UI.Parts.Common.Icon.IconContent	iconContent;
	[SerializeField]
	private Text						levelText;
	[SerializeField]
	private Text						numText;
	[SerializeField]
	private GameObject					newIcon;

	public void SetController(OwnedEmblemListController controller)
	{
		listConroller = controller;
	}

	private void Awake()
	{
		if (button != null) {
			// Clearing first keeps SelectNode from being registered twice if Awake runs again.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(SelectNode);
		}
	}

	protected override void UpdateNodeInner(object data)
	{
		var ee = data as EmblemEquip;
		if (ee == null) return;

		iconContent.SetIconContent(ee.emblem);

		levelText.text = ee.level.ToString ();
		// Counts above 99 show as 99, so a count of 150 displays 99. The locale text serves as the
		// numeric format string.
		var num = Mathf.Min (ee.GetCount (), 99);
		numText.text = num.ToString (Singleton<LocaleTextManager>.Instance.GetText ("EMBLEM_NUM"));

		newIcon.SetActive(!listConroller.IsChecked(ee));
	}
	
	protected OwnedEmblemListController listConroller;
}
