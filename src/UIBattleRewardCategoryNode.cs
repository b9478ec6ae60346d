/*
 * List node whose only content is a category name text, set by setParam.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleRewardCategoryNode : ListNode<App.Model.ModelBase> {
	[SerializeField]
	protected Text textName;

	/// <summary>
	/// カテゴリ名設定
	/// </summary>
    /// <param name="categoryName"></param>
    public void setParam(
		string categoryName
		){
		textName.text = categoryName;
	}

}
