using UnityEngine;

/// <summary>
/// パトロール：準備中.
/// </summary>
public class PatrolReadyPackage : PackageBase
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// The "ReadyButton" name has to match a button in this package's hierarchy.
		this.AddBtnEventListener("ReadyButton", this.onButton);
	}

	/// <summary>
	/// このシーンの開始時処理.
	/// </summary>
	protected override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// UI要素タッチ時のコールバック.
	/// </summary>
	private void onButton()
	{
		//次シーン.
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.PatrolStart);
	}
}
