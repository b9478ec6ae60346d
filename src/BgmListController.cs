/*
 * CheckMatchedBgmId selects the entry whose id matches and returns its list index; it returns -1
 * when no entry matches, or when the id is 0, which is also logged.
 */
using UnityEngine;
using App.Model;

public class BgmListController : ScrollSelectListController {
	// ボスが戦ったゲームのＢＧＭに一致しているかどうかの判定を行うついでにボスが戦ったゲームの音楽を選択するように処理を行う
	public int CheckMatchedBgmId(int bgmId)
	{
		// IDが不正だったら返してみる
		if (bgmId == 0)
		{
			Debug.LogError("Bgm ID is invalid");
			return -1;
		}
		var existIdIndex = GetList<Bgm>().FindIndex(bgm => bgm.id == bgmId);
		if (existIdIndex >= 0)
		{
			UpdateSelect(GetDataAtIndex(existIdIndex));
		}
		return existIdIndex;
	}
}
