using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 残り時間を表示するクラス
/// </summary>
public class TimeText : MonoBehaviour
{
	// 現在の残り時間.
	private float time;

	// 表示する分のテキスト.
	[SerializeField]
	private Text textMinute;

	// 表示する秒のテキスト.
	[SerializeField]
	private Text textSecond;


	/// <summary>
	/// MonoBehaviourの初期化.
	/// </summary>
	/// <remarks>
	/// やや冗長だがAwakeで済ませておく.
	/// </remarks>
	private void Awake()
	{
		// Only the minute text's material is rebound; the second text is assumed to share that
		// material.
		textMinute.material.shader = Shader.Find(textMinute.material.shader.name);

		time = 0.0f;

		UpdateView();
	}

	/// <summary>
	/// 表示する時間を設定する.
	/// 次のUpdateViewで表示が更新される.
	/// </summary>
	/// <param name="time">残り時間</param>
	public void SetTime(float time)
	{
		// Example: 125.7 seconds gives 2 minutes and 5 seconds, shown as "02" and "05"; fractions
		// are dropped, not rounded.
		int tmpMinute = (int)(time / 60.0f); // 分
		int tmpSecond = (int)(time % 60.0f); // 秒

		// This is 2, so both fields pad to two digits; minutes above 99 show as three digits.
		int maxDigit = 60.ToString().Length; // 最大桁数「60」の時の桁数

		// 渡された値を表示する.
		textMinute.text = tmpMinute.ToString().PadLeft(maxDigit, '0');
		textSecond.text = tmpSecond.ToString().PadLeft(maxDigit, '0');
	}

	/// <summary>
	/// 表示している秒数を取得する.
	/// </summary>
	/// <returns>表示している秒数（分は秒に変換され、加算される）</returns>
	public int GetTime()
	{
		// Reads back the displayed text, so it returns whole seconds and throws if either field
		// holds non-numeric text.
		return int.Parse(textMinute.text) * 60 + int.Parse(textSecond.text);
	}

	/// <summary>
	/// 時間情報を設定する.
	/// BindingControllerが呼び出す.
	/// </summary>
	/// <param name="time">残り時間</param>
	public void SetData(float time)
	{
		this.time = time;
	}

	/// <summary>
	/// Viewを更新する.
	/// BindingControllerが呼び出す.
	/// </summary>
	public void UpdateView()
	{
		SetTime(time);
	}
}
