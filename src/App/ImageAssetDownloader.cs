using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App
{
    public class ImageAssetDownloader :
	    MonoBehaviour
	{
		#region [Define]
		public delegate void LoadSuccessDelegate(Sprite sp);
		public delegate void LoadFailureDelegate(string errorMessage);
		#endregion

		#region [Property]
		#endregion

		#region [Function]
		#endregion

		#region [Private]
		//ここでは、AssetDataBaseを考慮した関数を利用する
		// 但し、「UseCache=true」の場合はアセットバンドルの中も参照する
		IEnumerator SubDownload(string assetBundleRelativePath, string assetName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			Sprite sp = null;

			if (useCache)
			{
				string error;
				LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleRelativePath, out error);
				if (bundle == null || bundle.assetBundle == null)
				{
					Debug.LogErrorFormat("bundle is null! asset name = {0}", assetName);
				}
				else
				{
					var ab = bundle.assetBundle;
					if (string.IsNullOrEmpty(subSpriteName))
					{
						//Spriteから呼んだ関数(assetName) = ロード対象のスプライト名
						var request = ab.LoadAssetAsync<Sprite>(spriteName);
						yield return request;
						sp = request.asset as Sprite;
					}
					else
					{
						var request = ab.LoadAssetWithSubAssetsAsync<Sprite>(spriteName);
						yield return request;
						var spList = request.allAssets as Sprite[];
						foreach (var tmp in request.allAssets)
						{
							var spTmp = tmp as Sprite;
							if (spTmp.name != subSpriteName) continue;
							sp = spTmp;
						}
					}
				}
			}
			else
			{
				var op = AssetBundleManager.LoadAssetAsync(assetBundleRelativePath, assetName, false);
				while (!op.IsDone())
				{
					yield return null;
				}

				if (AssetBundleManager.SimulateAssetBundleInEditor)
				{
#if UNITY_EDITOR
					sp = op.GetAsset<Sprite>();
#endif
				}
				else
				{
					var ab = op.GetResult<AssetBundle>();
					if (ab != null && string.IsNullOrEmpty(subSpriteName))
					{
						sp = ab.LoadAsset<Sprite>(spriteName);
					}
					else if (ab != null)
					{
						foreach (var spTmp in ab.LoadAssetWithSubAssets<Sprite>(spriteName))
						{
							if (spTmp.name != subSpriteName) continue;
							sp = spTmp;
						}
					}
				}
			}

			if (sp == null)
			{
				//取得失敗
				if (loadFailure != null)
				{
					loadFailure(string.Format("[Normal Mode] Sprite Load Error!\n assetName : {0}\n spriteName : {1}\n useCache : {2}\n", assetName, spriteName, useCache));
				}
				yield break;
			}

			if (loadSuccess != null)
			{
				loadSuccess(sp);
			}
		}

		#endregion

		#region [Public]
		/// <summary>
		/// Priavtete画像の読(argument: assetBundleName(ディレクトリ名), spriteName, useCache, loadSuccess, loadFailure)
		/// </summary>
		public void DownloadPrivate(string assetBundleName, string spriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			DownloadPrivateMulti(assetBundleName, spriteName, string.Empty, useCache, loadSuccess, loadFailure);
		}

		/// <summary>
		/// Priavtete画像(マルチ)の読(argument: assetBundleName(ディレクトリ名), spriteName, subSpriteName, useCache, loadSuccess, loadFailure)
		/// </summary>
		public void DownloadPrivateMulti(string assetBundleName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			//アセットバンドルの参照パス private/[assetBundleName]
			string assetBundleRelativePath = GetPrivateAbRelativePath(assetBundleName.ToLower());

			//アセットの参照パス assets/resources/ab/private/[assetBundleName]/[spriteName]
			string assetRelativePath = string.Format("assets/resources/ab/private/{0}/{1}", assetBundleName, spriteName);

			StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, spriteName, subSpriteName, useCache, loadSuccess, loadFailure));
		}

		/// <summary>
		/// アセットバンドルのパス(private/[argument: assetBundleName(ディレクトリ名)])を取得
		/// </summary>
		public static string GetPrivateAbRelativePath(string assetBundleName)
		{
			return string.Format("private/{0}", assetBundleName);
		}

		/// <summary>
		/// アセットバンドルのURI (ベースURI + アセットバンドル相対パス private/[argument: assetBundleName])を取得
		/// </summary>
		public static string GetPrivateUrl(string assetBundleName)
		{
			//{アセットバンドルの相対パス} private/[assetBundleName]
			string assetRelativePath = GetPrivateAbRelativePath(assetBundleName);

			//ベースのURL
			string url = PathManager.GetBaseDownloadingURL();
			//ベースのURL + アセットバンドル相対パス(private/[assetBundleName])
			url = PathManager.Combine(url, assetRelativePath);

			return url;
		}


		//@@@@@@@@@@@@@@@@@@@@@@@borderline@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\

		/// <summary>
		/// @@@-[BaseImage]
		/// </summary>
		public void DownloadPublicBasic(string assetBundleName, string spriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			
			DownloadPublicBasicMulti(assetBundleName, spriteName, string.Empty, useCache, loadSuccess, loadFailure);
		}

		/// <summary>
		/// @@@-[BaseImage]
		/// </summary>
		public void DownloadPublicBasicMulti(string assetBundleName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			//アセットバンドルの参照パス"public/basic/images/[assetBundleName]"
			string assetBundleRelativePath = GetPublicBasicAbRelativePath(assetBundleName.ToLower());

			//アセットの参照パス "assets/resources/ab/public/basic/images/[assetBundleName]/[spriteName]"
			string assetRelativePath = string.Format("assets/resources/ab/public/basic/images/{0}/{1}", assetBundleName, spriteName);

			StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, spriteName, subSpriteName, useCache, loadSuccess, loadFailure));
		}

		/// <summary>
		/// アセットバンドルのパスを取得 (public/basic/images/[assetBundleName])
		/// </summary>
		public static string GetPublicBasicAbRelativePath(string assetBundleName)
		{
			return string.Format("public/basic/images/{0}", assetBundleName);
		}

		/// <summary>
		/// アセットバンドルのURI (ベースURI + public/basic/images/[assetBundleName]/)を取得
		/// </summary>
		public static string GetPublicBasicUrl(string assetBundleName)
		{
			//アセットバンドルのパス public/basic/images/[assetBundleName]/"
			string assetRelativePath = GetPublicBasicAbRelativePath(assetBundleName);

			//ベースURI
			string url = PathManager.GetBaseDownloadingURL();

			//ベースURI + アセットバンドルパス
			url = PathManager.Combine(url, assetRelativePath);

			return url;
		}


		//@@@@@@@@@@@@@@@@@@@@@@@borderline@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\

		/// <summary>
		/// @@@-[Card]
		/// </summary>
		/// <param name="subspriteName">SubSprite Character Name</param>
		public void DownloadCard(string subspriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			//@@@-[ファイル名] [CharaSlot] [Global.png]
			//[BaseImage]→[global]→*.png(Sprite)

			DownloadPublicBasicMulti("global", "CharaSlot.png", subspriteName, useCache, loadSuccess, loadFailure);
		}

		/// <summary>
		/// @@@-[Item]
		/// </summary>
		public void DownloadItemIcon(long itemId, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			//@@@-[ファイル名] [Item] [Global.png]
			//[BaseImage]→[global]→*.png(Sprite)
			string subspriteName = string.Format("icon_{0}", itemId);
			DownloadPublicBasicMulti("global", "Item.png", subspriteName, useCache, loadSuccess, loadFailure);
		}

		public void DownloadItemCard(long id, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			//DLするsprite名の生成
			string spname = string.Format("icon_{0}.png", id);
			DownloadPublicBasic("ItemCard", spname, useCache, loadSuccess, loadFailure);
		}



		//@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@虹線@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@

		public void DownloadRiderDeck(string id, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			string assetBundleRelativePath = GetRiderDeckAbRelativePath(id);
			string assetRelativePath = string.Format("assets/artwork/resources/ab/private/character/{0}/deck_{0}.png", id);
			StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, assetRelativePath, string.Empty, useCache, loadSuccess, loadFailure));
		}

		public static string GetRiderDeckAbRelativePath(string assetBundleName)
		{
			return string.Format("private/character/{0}", assetBundleName);
		}

		public static string GetRiderAbUrl(string id)
		{
			string assetRelativePath = GetRiderDeckAbRelativePath(id);
			string url = PathManager.GetBaseDownloadingURL();
			url = PathManager.Combine(url, assetRelativePath);
			return url;
		}

		public void DownloadRiderIcon(string id, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure)
		{
			string assetBundleRelativePath = GetRiderIconAbRelativePath(id);
			string assetRelativePath = string.Format("assets/artwork/resources/ab/private/character/{0}/icon_{0}.png", id);
			StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, assetRelativePath, string.Empty, useCache, loadSuccess, loadFailure));
		}

		public static string GetRiderIconAbRelativePath(string id)
		{
			return string.Format("private/character/{0}", id);
		}
    }
    #endregion
}
