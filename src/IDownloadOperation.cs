using System.Collections;
using App.Core;

/// <summary>
/// An asset bundle load that AssetBundleManager drives with Update each frame. It can be yielded
/// from a coroutine until IsDone, and after an error it can be reset and polled again.
/// </summary>
public interface IDownloadOperation : IEnumerator
{
	bool Update();
	bool IsDone();
	bool IsError();
	ErrorCode GetError();
	string GetAssetBundleName();
	void Release();
	void ResetErrorData();

	/// <summary>
	/// The loaded bundle or asset; operations that load no object (scene loads, simulation) hold
	/// none.
	/// </summary>
	T GetResult<T>() where T : UnityEngine.Object
	{
		return null;
	}
}
