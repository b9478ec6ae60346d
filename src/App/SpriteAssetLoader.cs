/*
 * Loads sprites out of asset bundles and hands them to caller-supplied callbacks. Every entry
 * point fills a SpriteLoadData with a bundle path, an asset path, an optional sub-asset name and
 * the two callbacks, then runs Load, either directly or through DownloadAndLoad. DownloadAndLoad
 * uses a bundle already held by AssetBundleManager, or else has the inherited downloader fetch it.
 * It passes the load data through as the user object so that DownloadAssetSuccessCallback can
 * resume with Load. The LoadPublic* methods skip the download step, so their bundles must already
 * be loaded.
 */
using System;
using System.Collections;
using UnityEngine;

namespace App
{
	public class SpriteAssetLoader : AssetLoader
	{
		public SpriteAssetLoader ()
		{

		}

		/// <summary>
		/// Status is set to Loaded before the callback runs, so a callback that reads Status sees
		/// the final state; a null callback is allowed.
		/// </summary>
		protected void LoadAssetSuccessAction(SpriteLoadData loadData)
		{
			loadData.Status = AssetLoadStatus.Loaded;
			if(loadData.LoadSpriteSuccessCallback != null)
			{
				loadData.LoadSpriteSuccessCallback(loadData.Sprite);
			}
		}

		/// <summary>
		/// The message built by the inherited GetErrMsg is both stored on the data and passed to
		/// the callback, so callers without a callback can still read ErrorMessage.
		/// </summary>
		protected void LoadAssetFailureAction(SpriteLoadData loadData, string title)
		{
			loadData.Status = AssetLoadStatus.LoadError;


			string errorMessage = GetErrMsg(loadData, title);
			loadData.ErrorMessage = errorMessage;
			if(loadData.LoadSpriteFailureCallback != null)
			{
				loadData.LoadSpriteFailureCallback(errorMessage);
			}
		}

		/// <summary>
		/// userObj is the SpriteLoadData that DownloadAndLoad passed as the last Download argument;
		/// Load then looks the bundle up again by its path.
		/// </summary>
		private void DownloadAssetSuccessCallback(AssetDownloadData downloadData, System.Object userObj)
		{
			SpriteLoadData loadData = (SpriteLoadData)userObj;
			StartCoroutine(Load(loadData));
		}

		/// <summary>
		/// Forwards the downloader's message unchanged; unlike LoadAssetFailureAction, it leaves
		/// Status and ErrorMessage on the data as they were.
		/// </summary>
		private void DownloadAssetFailureCallback(AssetDownloadData downloadData, string errorMessage, System.Object userObj)
		{
			SpriteLoadData loadData = (SpriteLoadData)userObj;
			if(loadData.LoadSpriteFailureCallback != null)
			{
				loadData.LoadSpriteFailureCallback(errorMessage);
			}
		}

		/// <summary>
		/// Resolves the sprite from an already loaded bundle. A missing bundle is reported through
		/// the failure action.
		/// </summary>
		private IEnumerator Load(SpriteLoadData loadData)
		{
			string abRelativePath = loadData.AbRelativePath;
			string assetRelativePath = loadData.AssetRelativePath;
			string subAssetName = loadData.SubAssetName;

			string error;
			LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(loadData.AbRelativePath, out error);
			if(bundle == null)
			{
				LoadAssetFailureAction(loadData, "AssetBundle not loaded.");
				yield break;
			}

			{
				AssetBundle ab = bundle.assetBundle;
				// With no sub-asset name the asset itself is requested; otherwise the asset and
				// all its sub-assets are requested and searched by name below.
				AssetBundleRequest request = string.IsNullOrEmpty(loadData.SubAssetName)
					? ab.LoadAssetAsync<Sprite>(loadData.AssetRelativePath)
					: ab.LoadAssetWithSubAssetsAsync<Sprite>(loadData.AssetRelativePath);

				if(string.IsNullOrEmpty(loadData.SubAssetName))
				{
					loadData.Sprite = request.asset as Sprite;
				}
				else
				{
					var objects = request.allAssets;
					// The first sub-asset whose name equals SubAssetName is taken, and any later
					// ones with the same name are ignored.
					foreach(var obj in objects)
					{
						// Each object is cast to Sprite and its name read directly; the request
						// only holds sprite sub-assets.
						Sprite s = obj as Sprite;
						if(s.name == loadData.SubAssetName)
						{
							loadData.Sprite = s;
							break;
						}
					}
				}
				
				// This covers both a failed typed load and a sub-asset name that matched nothing,
				// e.g. SubAssetName "b" among sprites named "a" and "c".
				if(loadData.Sprite == null)
				{
					LoadAssetFailureAction(loadData, "Sprite load error.");
					yield break;
				}
			}
			
			LoadAssetSuccessAction(loadData);
		}


		/// <summary>
		/// Packs the arguments into a fresh SpriteLoadData and waits on the overload that takes the
		/// data.
		/// </summary>
		public IEnumerator DownloadAndLoad(string abRelativePath, string assetRelativePath, string subAssetName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			SpriteLoadData spAssetLoadData = new SpriteLoadData();
			spAssetLoadData.LoadSpriteSuccessCallback = loadSuccess;
			spAssetLoadData.LoadSpriteFailureCallback = loadFailure;
			
			spAssetLoadData.AbRelativePath = abRelativePath;
			spAssetLoadData.AssetRelativePath = assetRelativePath;
			spAssetLoadData.SubAssetName = subAssetName;

			yield return StartCoroutine(DownloadAndLoad(spAssetLoadData));
		}

		/// <summary>
		/// When the bundle is not yet loaded it is downloaded first, and loading continues from
		/// DownloadAssetSuccessCallback.
		/// </summary>
		public IEnumerator DownloadAndLoad(SpriteLoadData spAssetLoadData)
		{
			bool IsDownloadedAb = false;
			string error;
			if (AssetBundleManager.GetLoadedAssetBundle(spAssetLoadData.AbRelativePath, out error) != null)
			{
				IsDownloadedAb = true;
			}
			
			if(IsDownloadedAb)
			{
				yield return StartCoroutine(Load(spAssetLoadData));
			}
			else
			{
				yield return StartCoroutine(GetAbDownloader().Download(spAssetLoadData.AbRelativePath, DownloadAssetSuccessCallback, DownloadAssetFailureCallback, (System.Object)spAssetLoadData));
			}
		}

		/// <summary>
		/// Passing string.Empty as the sub-asset name makes Load request the whole asset instead of
		/// searching sub-assets.
		/// </summary>
		public IEnumerator LoadPublicAdd(string abName, string spriteName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			yield return StartCoroutine(LoadPublicAddMulti(abName, spriteName, string.Empty, loadSuccess, loadFailure));
		}

		public IEnumerator LoadPublicAdd(SpriteLoadData spLoadData)
		{
			yield return StartCoroutine(LoadPublicAddMulti(spLoadData));
		}

		/// <summary>
		/// Both paths derive from abName through the path managers; no download is attempted, so an
		/// unloaded bundle ends in the "AssetBundle not loaded." failure.
		/// </summary>
		public IEnumerator LoadPublicAddMulti(string abName, string spriteName, string subSpriteName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			SpriteLoadData loadData = new SpriteLoadData();
			loadData.AbRelativePath = AbPathManager.GetSpritePublicAddMulti(abName);
			loadData.AssetRelativePath = AssetPathManager.GetSpritePublicAddMulti(abName, spriteName);
			loadData.SubAssetName = subSpriteName;
			
			loadData.LoadSpriteSuccessCallback = loadSuccess;
			loadData.LoadSpriteFailureCallback = loadFailure;
			
			yield return StartCoroutine(Load(loadData));
		}
		public IEnumerator LoadPublicAddMulti(SpriteLoadData loadData)
		{
			yield return StartCoroutine(Load(loadData));
		}

		public IEnumerator LoadPublicBasic(string abName, string spriteName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			yield return StartCoroutine(LoadPublicBasicMulti(abName, spriteName, string.Empty, loadSuccess, loadFailure));
		}

		/// <summary>
		/// Load reads the data's fields at once, so a SpriteLoadData must be supplied.
		/// </summary>
		public IEnumerator LoadPublicBasic(SpriteLoadData spLoadData = null)
		{
			yield return StartCoroutine(Load(spLoadData));
		}

		/// <summary>
		/// Same flow as LoadPublicAddMulti, but with the basic path variants.
		/// </summary>
		public IEnumerator LoadPublicBasicMulti(string abName, string spriteName, string subSpriteName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			SpriteLoadData loadData = new SpriteLoadData();
			
			loadData.AbRelativePath = AbPathManager.GetSpritePublicBasic(abName);
			loadData.AssetRelativePath = AssetPathManager.GetSpritePublicBasic(abName, spriteName);
			loadData.SubAssetName = subSpriteName;
			
			loadData.LoadSpriteSuccessCallback = loadSuccess;
			loadData.LoadSpriteFailureCallback = loadFailure;
			
			yield return StartCoroutine(Load(loadData));
		}
		public IEnumerator LoadPublicBasicMulti(SpriteLoadData loadData)
		{
			yield return StartCoroutine(Load(loadData));
		}

		/// <summary>
		/// CreateCardLoadData fills in the paths and callbacks from the sub-sprite name; the bundle
		/// is downloaded if it is not loaded.
		/// </summary>
		public IEnumerator DownloadAndLoadCard(string subspriteName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			SpriteLoadData loadData = SpriteLoadData.CreateCardLoadData(subspriteName, loadSuccess, loadFailure);
			yield return StartCoroutine(DownloadAndLoad(loadData));
		}
		
		public IEnumerator DownloadAndLoadRiderDeck(string unitId, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			SpriteLoadData loadData = SpriteLoadData.CreateRiderDeckLoadData(unitId, loadSuccess, loadFailure);
			yield return StartCoroutine(DownloadAndLoad(loadData));
		}
		
		public IEnumerator DownloadAndLoadRiderIcon(string unitId, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			// The icon is in the rider deck's bundle; only its asset differs.
			SpriteLoadData loadData = SpriteLoadData.CreateRiderDeckLoadData(unitId, loadSuccess, loadFailure);
			loadData.AssetRelativePath = AssetPathManager.GetSpriteRiderIcon(unitId);
			yield return StartCoroutine(DownloadAndLoad(loadData));
		}
		
		/// <summary>
		/// The asset path is built here, e.g. abName "bg01" gives "private/adv/background/bg01",
		/// while the bundle path comes from AbPathManager; SubAssetName stays unset, so the whole
		/// asset is loaded.
		/// </summary>
		public IEnumerator DownloadAndLoadAdvBg(string abName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			string assetRelativePath = string.Format("private/adv/background/{0}", abName);
			SpriteLoadData loadData = new SpriteLoadData();
			loadData.AbRelativePath = AbPathManager.GetSpriteAdvBg(abName);
			loadData.AssetRelativePath = assetRelativePath;
			
			loadData.LoadSpriteSuccessCallback = loadSuccess;
			loadData.LoadSpriteFailureCallback = loadFailure;
			
			yield return StartCoroutine(DownloadAndLoad(loadData));
		}
		
		/// <summary>
		/// Same as DownloadAndLoadAdvBg, but with the character folder.
		/// </summary>
		public IEnumerator DownloadAndLoadAdvChar(string abName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
		{
			string assetRelativePath = string.Format("private/adv/character/{0}", abName);
			SpriteLoadData loadData = new SpriteLoadData();
			loadData.AbRelativePath = AbPathManager.GetSpriteAdvChar(abName);
			loadData.AssetRelativePath = assetRelativePath;
			
			loadData.LoadSpriteSuccessCallback = loadSuccess;
			loadData.LoadSpriteFailureCallback = loadFailure;
			
			yield return StartCoroutine(DownloadAndLoad(loadData));
		}
	}
}
