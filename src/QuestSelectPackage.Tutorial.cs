/*
 * Runs the first-time tutorial for quest selection, unless the own user reports IsOpen. A
 * navigation plays behind an overlay collider, and its key callbacks drive the area, stage and
 * battle windows. After the navigation ends and the tutorial is marked done, a requested battle
 * start presses the confirmation window's battle button.
 */
using UnityEngine;
using System.Collections;
using UI.Module.QuestSelect;
using UI;

public partial class QuestSelectPackage
{
	#region protected

	/// <summary>
	/// チュートリアル再生
	/// </summary>
	protected void TryPlayTutorial()
	{
		if (UserData.OwnUser.IsOpen()) return;
		StartCoroutine(PlayInitTutorial());
	}

	/// <summary>
	/// ナビゲーションの再生 
	/// </summary>
	protected IEnumerator PlayInitTutorial()
	{
		Singleton<SceneManager>.Instance.SetOverlayCollider(true);
		TutorialManager.Instance.onNavigationCallback = onNavigationCallback;
		yield return StartCoroutine(TutorialManager.Instance.PlayNavigation(TutorialManager.NavigationId.InitQuestSelect, false));
		TutorialManager.Instance.onNavigationCallback = null;

		yield return StartCoroutine(TutorialManager.Instance.DoneInitTutorial());

		// バトル開始の場合
		if (isBattleStartOnTutorialFinish)
		{
			confirmWindow.SendMessage("OnClickBattleButton");
		}
	}

	protected IEnumerator onNavigationCallback(string key)
	{
		switch(key)
		{
		// ストーリーのエリアを選ぶ
		case "selectArea":
			areaSelectWindow.SendMessage("OnSelectStoryLastArea");
			break;

		// ストーリーのステージを選ぶ
		case "selectStage":
			stageSelectWindow.SelectLastStage();
			break;

		// バトル開始ボタンを押させる
		case "battleStart":
			// Only recorded here; the press happens in PlayInitTutorial once DoneInitTutorial has
			// completed.
			isBattleStartOnTutorialFinish = true;
			break;
		}

		yield break;
	}

	#endregion protected
}
