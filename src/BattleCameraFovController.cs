/*
 * Sets the attached camera's vertical field of view once at startup so the horizontal view matches
 * what the reference aspect, 16:9 by default, would show at the inspector value.
 */
using UnityEngine;

public class BattleCameraFovController : MonoBehaviour
{
	[SerializeField]
	private float acpectRatioWidth = 16f;
	[SerializeField]
	private float acpectRatioHeight = 9f;

	/// <summary>
	/// 画面比率に応じて描画領域を固定する
	/// </summary>
	private void Awake()
	{
		var camera = this.GetComponent<Camera>();

		if (camera != null)
		{
			camera.fieldOfView = this.GetFieldOfViewSupportedAspectRatio(camera.fieldOfView);
		}
	}

	/// <summary>
	/// 領域比率に対応したFOVを計算して取得する
	/// </summary>
	/// <param name="fieldOfView"> 対象となるカメラのFOV </param>
	private float GetFieldOfViewSupportedAspectRatio(float fieldOfView)
	{
		// ゲームループ中のw, hは変わらないので
		// ゲーム開始時に一度だけ計算すればよい
		var hfovRad = fieldOfView / 2f * Mathf.Deg2Rad;
		var hfovRadSupportedAspectRatio = Mathf.Atan(this.acpectRatioWidth / this.acpectRatioHeight * Mathf.Tan(hfovRad));
		// Example: FOV 60 gives a horizontal half-angle of 45.7°; on a 4:3 screen atan(0.75 ×
		// 1.026) ≈ 37.6°, so 75.2 is returned, while a 16:9 screen returns 60.
		var vfovRadSupportedAspectRatio = Mathf.Atan((float)Screen.height / (float)Screen.width * Mathf.Tan(hfovRadSupportedAspectRatio));
		var vfovSupportedAspectRatio = vfovRadSupportedAspectRatio * Mathf.Rad2Deg;
		var newFOV = vfovSupportedAspectRatio * 2f;

		return newFOV;
	}
}
