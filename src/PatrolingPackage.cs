using UnityEngine;

/// <summary>
/// パトロール：中.
/// </summary>
public class PatrolingPackage : PackageBase
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// The "ReturnButton" name has to match a button in this package's hierarchy.
		AddBtnEventListener("ReturnButton", this.onButton);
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
		//前シーン.
		Singleton<SceneManager>.Instance.PrevScene(true);
	}
}
