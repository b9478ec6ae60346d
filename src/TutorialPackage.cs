/*
 * Runs when the tutorial scene is created, and only for users still in the tutorial. It records a
 * finished step passed in the scene parameters, if there is one, and closes the initial tutorial
 * at its last step. On start it hands off to the tutorial manager's next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using App;
using UI;
using UI.Module;
using UI.Module.Tutorial;

/// <summary>
/// チュートリアルのパッケージです.
/// </summary>
public class TutorialPackage : PackageBase
{
	/// <summary>
	/// 進捗を強制的に表示
	/// </summary>
	protected bool forceShowProgress = false;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public TutorialPackage()
	{
	}

	/// <summary>
	/// 生成
	/// </summary>
	public override IEnumerator OnCreate()
	{
		yield return StartCoroutine(this.OnCreate(null));
	}

	/// <summary>
	/// 生成
	/// </summary>
	public override IEnumerator OnCreate(Hashtable sceneParams)
	{
		if (!UserData.OwnUser.IsInTutorial())
		{
			yield break;
		}
		this.forceShowProgress = false;
		// Only the key's presence matters; its value is ignored.
		if (sceneParams != null && sceneParams.ContainsKey("ShowProgress"))
		{
			this.forceShowProgress = true;
		}
		if (sceneParams != null && sceneParams.ContainsKey("DoneStep"))
		{
			int step;
			bool ok = int.TryParse(sceneParams["DoneStep"].ToString(), out step);
			if (!ok)
			{
				Debug.LogWarning("step parse error, str = " + sceneParams["DoneStep"]);
				// A step that does not parse as an integer also skips the last-step check below.
				yield break;
			}
			yield return StartCoroutine(TutorialManager.Instance.DoneStep(TutorialManager.CastStep(step)));
		}

		// 最後のステップの場合
		if (TutorialManager.Instance.IsLastStep)
		{
			yield return StartCoroutine(TutorialManager.Instance.DoneInitTutorial());
		}
	}

	/// <summary>
	/// 開始
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();
		// Uses the flag set during OnCreate; without a ShowProgress key it stays false.
		TutorialManager.Instance.NextScene(this.forceShowProgress);
	}
}
