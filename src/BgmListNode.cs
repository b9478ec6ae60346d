/*
 * Renders one BGM list row as either a category header, when the Bgm id is 0, showing its series
 * title, or a track row with a scrolling name and on/off check marks. Category rows never report
 * as enabled and have their sound trigger turned off.
 */
using App.Model;
using UnityEngine;
using UnityEngine.UI;

public class BgmListNode : ScrollSelectListNode {

	[SerializeField]
	Button button;

	[SerializeField]
	GameObject	bgmObj;
	[SerializeField]
	ScrollText	title;
	[SerializeField]
	GameObject	offChk;
	[SerializeField]
	GameObject	onChk;
	[SerializeField]
	PlaySETrigger	seTrigger;

	[SerializeField]
	GameObject categoryObj;
	[SerializeField]
	Text categoryName;

	public int bgmId;
	
	void Awake(){
		button.onClick.AddListener(OnSelectNode);
	}

	protected override void UpdateNodeInner(object data){
		base.UpdateNodeInner(data);

		Bgm bgm = data as Bgm;
		// bgmId has to be set before the isCategoryNode calls below, which read it.
		bgmId	= bgm.id;
	
		bgmObj.SetActive(!isCategoryNode());
		categoryObj.SetActive(isCategoryNode());
		if (isCategoryNode())
		{
			// カテゴリに応じた名前にする。
			categoryName.text = App.Data.Series.GetByKey(bgm.series_id).title;
		}
		else
		{
			title.SetTextWithAnimation(bgm.name);

			ToggleChk(controller.IsSelected(data));
		}

		// カテゴリ部の場合はＳＥを鳴らさない
		if (seTrigger != null)
		{
			seTrigger.enabled = !isCategoryNode();
		}
	}

	private void OnSelectNode(){
		// A tap only counts on a track row that is not already checked, so tapping the selected
		// track again does nothing.
		if(IsEnable() && !IsSelected()) OnClick();
	}
	public bool isCategoryNode()
	{
		return (bgmId == 0);
	}
	
	public override void Select(){
		base.Select();
		ToggleChk(true);
	}
	
	public override void Remove(){
		base.Remove();
		ToggleChk(false);
	}
	
	public override void Reset(){
		base.Reset();
		ToggleChk(false);
	}

	public override bool IsEnable(){
		return !isCategoryNode();
	}
	
	public bool IsSelected(){
		// Selection is read back from the check mark, which Select, Remove, Reset and
		// UpdateNodeInner all set through ToggleChk.
		return onChk.activeSelf;
	}

	void ToggleChk(bool isSelected){
		onChk.SetActive(isSelected);
		offChk.SetActive(!isSelected);
	}

}
