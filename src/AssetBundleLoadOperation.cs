/*
 * Load operations polled through AssetBundleManager. Each type implements Update, which reports
 * whether more polling is needed, and IsDone, which the IEnumerator base exposes through MoveNext
 * so that a coroutine can yield an operation until it completes. The level operation starts an
 * async scene load once its bundle is available. The One and OnlyFull operations wait for a bundle
 * and fail with a timeout error after AssetBundleManager.TimeoutSecond, while the simulation types
 * finish at once. Errors are kept as strings and mapped to ErrorCode through AppError.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using App.Core;
/// <summary>
/// Load operation that relies on AssetBundleManager.
/// </summary>
public abstract class AssetBundleLoadOperation : IEnumerator
{
    /// <summary>
    /// Error text stored when a wait runs past its timeout; GetError passes it to AppError like any
    /// other error string.
    /// </summary>
    public const string TimeoutErrorString = "Timeout";
    public abstract bool Update();
    public abstract bool IsDone();
    public abstract bool IsError();
    /// <summary>
    /// Returns null, so yielding the operation only waits and passes back no value.
    /// </summary>
    public object Current
    {
        get
        {
            return null;
        }
    }
    /// <summary>
    /// MoveNext itself does not call Update; it only reports whether the operation is still
    /// pending.
    /// </summary>
    public bool MoveNext()
    {
        return !IsDone();
    }

    public void Reset()
    {
    }
    /// <summary>
    /// A threshold of -1 turns the timeout off; otherwise elapsed 10.2 against a threshold of 10
    /// returns true, and elapsed 9.9 returns false.
    /// </summary>
    protected bool CalcTimeout(float elapsed, float slashold)
    {
        if (Mathf.Approximately(slashold, -1f))
        {
            // Default
            return false;
        }
        return elapsed >= slashold;
    }
}

/// <summary>
/// Level load for simulation: it is done immediately, reports no error and has an empty bundle
/// name.
/// </summary>
public class AssetBundleLoadLevelSimulationOperation : AssetBundleLoadOperation, IDownloadOperation
{
    public AssetBundleLoadLevelSimulationOperation()
    {
    }

    public string GetAssetBundleName()
    {
        return string.Empty;
    }

    public override bool Update()
    {
        return false;
    }

    public override bool IsDone()
    {
        return true;
    }

    public override bool IsError() { return false; }

    public ErrorCode GetError()
    {
        return ErrorCode.Ok;
    }

    public void Release()
    {
    }

    public void ResetErrorData()
    {
    }
}

/// <summary>
/// Load an AssetBundle Level with AssetBundleLoadAssetOperation().
/// </summary>
public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation, IDownloadOperation
{
    protected string assetBundleName;
    protected string levelName;
    protected bool isAdditive;
    protected string downloadingError;
    protected UnityEngine.AsyncOperation request;

    /// <summary>
    /// Stores the names only; nothing loads until Update is polled.
    /// </summary>
    public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
    {
        this.assetBundleName = assetbundleName;
        this.levelName = levelName;
        this.isAdditive = isAdditive;
    }

    public string GetAssetBundleName()
    {
        return assetBundleName;
    }

    // Returns true if more Update calls are required.
    public override bool Update()
    {
        // Polling stops once the scene request exists or while the manager is not working.
        if (request != null || !AssetBundleManager.IsWorking)
        {
            return false;
        }

        // The out parameter overwrites downloadingError on each poll.
        LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out downloadingError);
        if (bundle != null)
        {
            UnityEngine.SceneManagement.LoadSceneMode mode = (isAdditive) ? UnityEngine.SceneManagement.LoadSceneMode.Additive : UnityEngine.SceneManagement.LoadSceneMode.Single;
            // Starts the scene load once; the non-null request makes later Update calls return
            // false at once.
            request = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName, mode);
            return false;
        }
        // The bundle is not loaded yet, so keep polling.
        return true;
    }

    public override bool IsDone()
    {
        // Return if meeting downloading error.
        // downloadingError might come from the dependency downloading.
        if (request == null && downloadingError != null)
        {
            // An error that arrives before the scene request exists ends the operation, and it is
            // logged each time IsDone is checked.
            UnityEngine.Debug.LogError(downloadingError);
            return true;
        }
        // Otherwise the operation is done only when the scene request finishes.
        return request != null && request.isDone;
    }

    public override bool IsError() { return !string.IsNullOrEmpty(downloadingError); }

    public ErrorCode GetError()
    {
        return AppError.WWWError2ErrorCode(downloadingError);
    }

    public void Release()
    {
    }

    public void ResetErrorData()
    {
    }
}

/// <summary>
/// 読み込み済みのAssetBundleと参照数を保持するクラスです
/// </summary>
public class LoadedAssetBundle
{
    public AssetBundle assetBundle;
    /// <summary>
    /// Starts at 1 for the holder that created the entry.
    /// </summary>
    public int referencedCount;

    public LoadedAssetBundle(UnityEngine.AssetBundle assetBundle)
    {
        this.assetBundle = assetBundle;
        this.referencedCount = 1;
    }
}


/// <summary>
/// 一個だけアセットバンドルを読み込むクラスです
/// </summary>
public class AssetBundleLoadOperationOne : AssetBundleLoadOperation, IDownloadOperation
{
    private string downloadingError = null;
    private UnityEngine.AssetBundleRequest req;

    private IDownloadOperation op = null;           // 自作の DownloadOperation インスタンス
    private LoadedAssetBundle bundle = null;        // 取得したアセットバンドル

    private string assetBundleName = string.Empty;
    private float elapsedTime = 0f;

    // タイムアウト計測する時間
    private float timeoutTime = -1f;


    /// <summary>
    /// The timeout is read from AssetBundleManager.TimeoutSecond once, at construction; a value of
    /// -1 there means wait without limit.
    /// </summary>
    public AssetBundleLoadOperationOne(string bundleName)
    {
        assetBundleName
            = bundleName;

        elapsedTime
            = 0f;
        timeoutTime
            = AssetBundleManager.TimeoutSecond;
    }

    public string GetAssetBundleName()
    {
        return assetBundleName;
    }

    public T GetResult<T>() where T : UnityEngine.Object
    {
        // Null until a poll has found the bundle, or when the bundle is not of type T.
        return bundle != null ? bundle.assetBundle as T : null;
    }

    // Returns true if more Update calls are required.
    public override bool Update()
    {
        if (!AssetBundleManager.IsWorking)
        {
            return false;
        }
        // Each poll overwrites the bundle and the error with what the manager reports now, and
        // adds the frame delta to the elapsed time.
        bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out downloadingError);
        elapsedTime += UnityEngine.Time.deltaTime;

        // The timeout applies only while no bundle is loaded; with TimeoutSecond at 30, the poll
        // at which the elapsed time reaches 30 stores TimeoutErrorString.
        if (bundle == null && CalcTimeout(elapsedTime, timeoutTime))
        {
            downloadingError = TimeoutErrorString;
        }

        // エラーが発生していたらダウンロード処理を終了する.
        if (!string.IsNullOrEmpty(downloadingError))
        {
            // An error ends polling with a warning that names the bundle.
            UnityEngine.Debug.LogWarning(downloadingError + "\nbundleName:" + this.assetBundleName);
            return false;
        }
        if (bundle != null)
        {
            return false;
        }
        // まだ読み込みが終わっていないので更新を続ける。
        return true;
    }

    public override bool IsDone()
    {
        // Return if meeting downloading error.
        // downloadingError might come from the dependency downloading.
        if (bundle == null && IsError())
        {
            // An error with no bundle counts as done, so a waiting coroutine stops and IsError
            // then tells the caller it failed.
            return true;
        }

        // isDone ステータス check
        return bundle != null;
    }

    public override bool IsError()
    {
        return !(string.IsNullOrEmpty(this.downloadingError));
    }

    public ErrorCode GetError()
    {
        return AppError.WWWError2ErrorCode(this.downloadingError);
    }

    /// <summary>
    /// リソースの参照を開放してガーベジコレクターの掃除対象にする処理
    /// </summary>
    public void Release()
    {
        // Does nothing in either case, so the bundle stays loaded.
        if (bundle != null && bundle.assetBundle != null)
        {
            // 開放処理は行わない
        }
    }

    public void ResetErrorData()
    {
        // Clears the elapsed time and the error, so the same operation can be polled again with a
        // fresh timeout.
        elapsedTime = 0f;
        downloadingError = string.Empty;
    }
}

/// <summary>
/// simulateAssetBundleの場合に読み込みを行うクラスですが、
/// 現在はバンドルファイル化しないとのことなので使っていない可能性が
/// </summary>
public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadOperation, IDownloadOperation
{
    private UnityEngine.Object simulatedObject = null;
    private UnityEngine.Object[] simulatedObjects = null;

    /// <summary>
    /// The single-object constructor keeps the object both as the named object and as a one-item
    /// array.
    /// </summary>
    public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
    {
        this.simulatedObject = simulatedObject;
        this.simulatedObjects = new UnityEngine.Object[] { simulatedObject };
    }
    /// <summary>
    /// The array constructor leaves simulatedObject null, so GetAssetBundleName returns an empty
    /// string.
    /// </summary>
    public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object[] simulatedObject)
    {
        this.simulatedObjects = simulatedObject;
    }
    public string GetAssetBundleName()
    {
        return simulatedObject != null ? simulatedObject.name : string.Empty;
    }

    public T GetAsset<T>() where T : UnityEngine.Object
    {
        T ret = null;
        // Returns the first object of type T in array order. If a Texture2D comes first while T is
        // Sprite, it is turned into a new Sprite over the full texture with a centered pivot, so a
        // 256 by 128 texture gives a 256 by 128 rect. Returns null when nothing matches.
        foreach (var simulatedObject in simulatedObjects)
        {
            if (simulatedObject is T)
            {
                ret = simulatedObject as T;
                break;
            }
            // Texture2D -> Spriteの場合にちょっと重いSprite.Create行うかもしれないので、
            // 一応同じファイルで同じ名前ではないかの条件も入れておきたいけどどうしよう
            else if (simulatedObject is UnityEngine.Texture2D && typeof(T) == typeof(UnityEngine.Sprite))
            {
                var texture = simulatedObject as UnityEngine.Texture2D;
                ret = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
                break;
            }
        }
        return ret;
    }
    public List<T> GetAssets<T>() where T : UnityEngine.Object
    {
        List<T> ret = new List<T>();
        foreach (var simulatedObject in simulatedObjects)
        {
            // The result has one entry per object, with null wherever an object is not a T.
            ret.Add(simulatedObject as T);
        }
        return ret;
    }

    // There is no overhead. Return always false immediately.
    public override bool Update()
    {
        return false;
    }

    public override bool IsDone()
    {
        return true;
    }
    public override bool IsError() { return false; }

    public ErrorCode GetError()
    {
        return ErrorCode.Ok;
    }

    public void Release()
    {
    }

    public void ResetErrorData()
    {
    }
}

/// <summary>
/// AssetBundle専用のLoadOperationクラス
/// </summary>
public class AssetBundleLoadOnlyOperationFull : AssetBundleLoadOperation, IDownloadOperation
{
    protected string assetBundleName;
    protected string downloadingError;

    // 完了したときにセットされるAssetBundle.
    private AssetBundle loadedBundle;
    private float elapsedTime = 0f;


    // AssetBundleRequestが処理中か処理終わっているかを判定する表示できる値になる値
    const float IsDoneEnableToProgressValue = 1.0f;
    // 処理が完了したかどうか
    private bool isDone = false;

    /// <summary>
    /// Polling timeout taken from AssetBundleManager.TimeoutSecond; -1 means none.
    /// </summary>
    private float timeoutTime = -1f;
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="bundleName"></param>
    public AssetBundleLoadOnlyOperationFull(string bundleName)
    {
        assetBundleName
            = bundleName;
        elapsedTime
            = 0f;
        timeoutTime = AssetBundleManager.TimeoutSecond;
    }
    /// <summary>
    /// ダウンロード時のエラー情報を取得する.
    /// </summary>
    /// <returns></returns>
    public string DownloadingError()
    {
        return downloadingError;
    }

    public string GetAssetBundleName()
    {
        return this.assetBundleName;
    }

    /// <summary>
    /// ダウンロードしたアセットバンドルを取得する.
    /// </summary>
    /// <returns></returns>
    public T GetResult<T>() where T : UnityEngine.Object
    {
        return loadedBundle as T;
    }

    /// <summary>
    /// ダウンロード処理を行う.
    /// </summary>
    /// <returns></returns>
    public override bool Update()
    {
        if (!AssetBundleManager.IsWorking)
        {
            // ロード処理が実行されていない
            return false;
        }

        // Same polling as the single-bundle operation, except that a found bundle is also latched
        // in isDone and loadedBundle.
        LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out downloadingError);
        elapsedTime += UnityEngine.Time.deltaTime;
        if ((bundle == null) && CalcTimeout(elapsedTime, timeoutTime))
        {
            downloadingError = TimeoutErrorString;
        }

        // エラーが発生していたらダウンロード処理を終了する.
        if (!string.IsNullOrEmpty(downloadingError))
        {
            // Logged as an error, and polling stops.
            UnityEngine.Debug.LogError(downloadingError);
            return false;
        }
        if (bundle != null)
        {
            isDone = true;
            loadedBundle = bundle.assetBundle;
            // もうやることがないので.
            return false;
        }

        return true;
    }

    /// <summary>
    /// リクエストが完了しており, AssetBundleを取得する準備ができているかどうかを返す.
    /// </summary>
    /// <returns></returns>
    public override bool IsDone()
    {
        // Done once the bundle has been latched or any error string is present.
        return isDone || IsError();
    }

    /// <summary>
    /// エラー発生の確認
    /// </summary>
    /// <returns></returns>
    public override bool IsError()
    {
        return !(string.IsNullOrEmpty(downloadingError));
    }

    public ErrorCode GetError()
    {
        return AppError.WWWError2ErrorCode(downloadingError);
    }

    /// <summary>
    /// リソースの参照を開放してガーベジコレクターの掃除対象にする処理
    /// </summary>
    public void Release()
    {
        // Leaves the loaded bundle in place.
        if (this.loadedBundle != null)
        {
            // 読み込んだものは外さない
        }
    }

    public void ResetErrorData()
    {
        // Resets the elapsed time and the error so the timeout counts again from zero; isDone and
        // loadedBundle are kept.
        this.elapsedTime = 0f;
        this.downloadingError = string.Empty;
    }
}
