/*
 * Plays an adventure (a scripted story scene) chosen by the creation parameters, then moves to the
 * next scene. OnCreate reads the parameters and fetches the adventure through AdvService. It then
 * builds the stage module and hands both to advPlayer. When the stage finishes showing, playback
 * starts, and the screen button steps it forward. When the player finishes, RequestAdvDone reports
 * the adventure as seen for the stage in the stored parameters and changes scene. The parameters
 * are kept in datas so the finish step can read them and pass them on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using UI;
using UI.Module;
using UI.Module.Adv;

public class AdvPackage : PackageBase
{
	/// <summary>
	/// 入力パラメータ
	/// </summary>
	public enum Keys
	{
		/// <summary> アドベンチャーID </summary>
		AdvId,
		/// <summary> 次のシーンラベル </summary>
		NextSceneLabel,
		/// <summary> スキップが可能かどうか </summary>
		CanSkip,
	}

	[SerializeField] private AdvPlayer advPlayer;
	[SerializeField] private UnityEngine.UI.Button button;
	[SerializeField] private UnityEngine.UI.RawImage fadeFrontImage;

	/// <summary>
	/// Stays at its default unless a NextSceneLabel parameter is given; RequestAdvDone swaps
	/// SceneLabel.None for MyPage.
	/// </summary>
	private SceneLabel nextSceneLabel;
	/// <summary>
	/// Holds the creation parameters; RequestAdvDone reads its "Stage" entry and forwards the whole
	/// table to the next scene.
	/// </summary>
	private Hashtable datas;
	private App.Model.Adv adv;

	public override IEnumerator OnCreate(Hashtable datas)
	{
		bool t = true;

		// パラメータから必要項目を取る

		string advId = datas[Keys.AdvId.ToString()] as string;
		// Without an id, creation ends here, so no stage or player is set up.
		if(string.IsNullOrEmpty(advId))
		{
			Debug.LogError("AdvId is requried.");
			yield break;
		}

		string nextSceneLabel = datas[Keys.NextSceneLabel] as string;
		if (!string.IsNullOrEmpty(nextSceneLabel))
		{
			this.nextSceneLabel = SceneTable.GetUnitySceneLabel (nextSceneLabel);
		}

		// Skipping is allowed when CanSkip is absent; when present it is cast to bool and used as
		// given. For example, absent gives true and false gives false.
		bool canSkip = !datas.ContainsKey(Keys.CanSkip) || (bool)datas[Keys.CanSkip] == t;
		advPlayer.SetSkipButtonActive(canSkip);

		// アドベンチャーの取得

		var service = new App.Service.AdvService();
		// Waits for the request to finish, so AdvGet holds the response when the next line reads
		// it.
		yield return StartCoroutine(service.RequestGet(advId));
		adv = service.AdvGet.adv;

		AdvDataLoader loader = new AdvDataLoader(adv);
		if(loader == null)
		{
			Debug.LogError("adv data loader is null.");
			yield break;
		}

		AdvStageModule advStage = ModuleFactory.CreateModule<AdvStageModule>();
		// Run is deferred to this callback, so playback starts only after the stage has finished
		// showing.
		advStage.ShowFinishCallBack = OnShowAdvStage;
		advStage.onSystemCallback = OnSystemCallbackRoutine;
		addObject(advStage.gameObject, "AdvStage");

		// フェードするのはパッケージのパーツで演出する
		advStage.AddRawImageFadeTransitionEffect(fadeFrontImage);
		advStage.SetFadeFrontImage(fadeFrontImage);
		// Moving the stage to the first sibling makes it draw behind this package's own parts,
		// such as the fade image and the button.
		advStage.transform.SetAsFirstSibling();

		advStage.Show();

		advPlayer.Initialize(adv, loader, advStage);
		advPlayer.onFinish = OnFinishAdv;
		button.onClick.AddListener(OnButton);

		// Stored only when creation reaches the end; an early exit above leaves it unset.
		this.datas = datas;
	}

	private void OnShowAdvStage()
	{
		advPlayer.Run();
	}

	private void OnFinishAdv()
	{
		StartCoroutine(RequestAdvDone());
	}

	private IEnumerator RequestAdvDone()
	{
		if (nextSceneLabel == SceneLabel.None) 
		{
			nextSceneLabel = SceneLabel.MyPage;
			Debug.LogWarning ("next scene is none.");
		}

		// 見たことを報せる
		Stage stage = datas ["Stage"] as Stage;
		// The done request needs both the stage id and the adventure id. The local user stage is
		// then marked too, so it matches the server without a reload.
		if (adv != null && stage != null) 
		{
			var service = new App.Service.AdvService ();
			yield return StartCoroutine (service.RequestDone (stage.id, adv.id));

			UserStage userStage = UserData.Stage.FindByStageId (stage.id);
			if (userStage != null) 
			{
				userStage.DoneAdv (adv.id);
			}
		} 
		else 
		{
			Debug.LogWarning ("stage or adv is null.");
		}

		// 次はロード完了まで画面にアドベンチャーを残しておく
		if (datas == null) 
		{
			Singleton<SceneManager>.Instance.NextScene (nextSceneLabel, true);
		} 
		else 
		{
			// The same parameter table is handed on to the next scene, with no transition effect.
			Singleton<SceneManager>.Instance.NextScene (nextSceneLabel, true, UI.TransitionEffect.EffectType.None, datas, false);
		}
	}

	private void OnButton()
	{
		advPlayer.Play();
	}

	/// <summary>
	/// アドベンチャーの離散スクリプト @system
	/// </summary>
	private IEnumerator OnSystemCallbackRoutine(AdvCommand command)
	{
		// Element 1 of the @system command names the action; a missing name ends the routine with
		// an error.
		string type = command[1];
		if (string.IsNullOrEmpty (type)) 
		{
			Debug.LogError ("system callback type is null or empty.");
			yield break;
		}

		// Matching is case-insensitive. "tutorial" waits for the name input popup before the
		// routine ends, and any other value falls through to the error log.
		switch (type.ToLower())
		{
		case "tutorial":
			yield return TutorialManager.Instance.ShowNameInputPopup();
			yield break;
		}

		Debug.LogErrorFormat ("invalid system callback type:{0}", type);
	}
}
