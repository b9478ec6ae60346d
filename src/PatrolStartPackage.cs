using UnityEngine;
using System.Collections;

/// <summary>
/// パトロール：パトロール開始.
/// </summary>
public class PatrolStartPackage : PackageBase
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// このシーンの開始時処理.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// Starts the coroutine by its string name, so renaming express breaks this call without
		// any compile error.
		StartCoroutine("express");
	}

	/// <summary>
	/// express this instance.
	/// </summary>
	/// <returns>The express.</returns>
	private IEnumerator express()
	{
		// Holds the start screen for one second before moving to the patrol screen.
		yield return new WaitForSeconds(1.0f);
		Singleton<SceneManager>.Instance.NextScene(SceneLabel.Patrol, true);
		yield return 0;
	}
}
