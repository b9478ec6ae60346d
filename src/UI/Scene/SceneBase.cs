using UnityEngine;


namespace UI.Scene
{
	/// <summary>
	/// シーンの基底クラス
	/// </summary>
	public abstract class SceneBase : MonoBehaviour
	{
		/// <summary>
		/// Start時のオーバーライド用
		/// </summary>
		public abstract void OnStart();
		
		/// <summary>
		/// Finish時のオーバーライド用
		/// </summary>
		public abstract void OnFinish();

	}
}
