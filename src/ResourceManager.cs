using System;
using System.Collections;
using UnityEngine;
using App;
using App.Core;

/// <summary>
/// Holds the asset loaders of the running game (ADX, asset bundles) and the batch downloader and
/// loader of the scene being opened. GameManager makes it from its prefab at start.
/// </summary>
public class ResourceManager : Singleton<ResourceManager>
{
	private AdxAssetLoader adxAssetLoader;
	private AssetBundleDownloader assetBundleDownloader;
	private BatchAssetDownloader batchAssetDownloader;
	private BatchAssetLoader batchAssetLoader;

	public AdxAssetLoader AdxAssetLoader
	{
		get
		{
			if (adxAssetLoader == null)
			{
				adxAssetLoader = GetOrAddComponent<AdxAssetLoader>();
			}
			return adxAssetLoader;
		}
	}

	public AssetBundleDownloader AssetBundleDownloader
	{
		get
		{
			if (assetBundleDownloader == null)
			{
				assetBundleDownloader = GetOrAddComponent<AssetBundleDownloader>();
			}
			return assetBundleDownloader;
		}
	}

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	private T GetOrAddComponent<T>() where T : Component
	{
		T component = GetComponentInChildren<T>();
		return component != null ? component : gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Replaces the scene's downloader by a new one of the given type (none for null).
	/// </summary>
	public void SetBatchAssetDownloader(Type type, Hashtable sceneParams)
	{
		if (batchAssetDownloader != null)
		{
			Destroy(batchAssetDownloader);
			batchAssetDownloader = null;
		}
		if (type == null)
		{
			return;
		}
		batchAssetDownloader = gameObject.AddComponent(type) as BatchAssetDownloader;
		batchAssetDownloader.Initialize(sceneParams);
	}

	/// <summary>
	/// Replaces the scene's loader by a new one of the given type (none for null). The loader
	/// stays until the next scene sets its own, so the scene can read what it loaded.
	/// </summary>
	public void SetBatchAssetLoader(Type type, Hashtable sceneParams)
	{
		if (batchAssetLoader != null)
		{
			Destroy(batchAssetLoader);
			batchAssetLoader = null;
		}
		if (type == null)
		{
			return;
		}
		batchAssetLoader = gameObject.AddComponent(type) as BatchAssetLoader;
		batchAssetLoader.Initialize(sceneParams);
	}

	public bool EnableBatchAssetDownloader()
	{
		return batchAssetDownloader != null && batchAssetDownloader.IsEnable();
	}

	public bool EnableBatchAssetLoader()
	{
		return batchAssetLoader != null && batchAssetLoader.IsEnable();
	}

	public IEnumerator GetBatchAssetDownloadRoutine(Action<float> onProgress, Action<ErrorCode> onFail, Action<int> onComplete)
	{
		return batchAssetDownloader.Download(onProgress, onFail, onComplete);
	}

	public IEnumerator GetAssetLoaderRoutine(Action<float> onProgress, Action<ErrorCode> onFail, Action onComplete)
	{
		return batchAssetLoader.Load(onProgress, onFail, onComplete);
	}

	/// <summary>
	/// The scene's loader, when it is of type T.
	/// </summary>
	public T GetAssetLoader<T>() where T : BatchAssetLoader
	{
		return batchAssetLoader as T;
	}
}
