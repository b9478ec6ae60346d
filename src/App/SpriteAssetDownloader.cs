/*
 * Builds asset-bundle paths and asset paths for sprite images in the private, public add, public
 * basic, card and character groups. Each request method starts SubDownload with those paths, the
 * caller's two delegates and userObj; SubDownload ends at its first step, so neither delegate is
 * called. The single-sprite overloads pass an empty sub-sprite name to their Multi versions. The
 * request methods lowercase the bundle name in the bundle path but keep it as passed in the asset
 * path. Static helpers return bundle paths, and URLs made by joining them onto PathManager's base
 * URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App
{
    public class SpriteAssetDownloader :
        MonoBehaviour
    {
        #region [Define]
        /// <summary>
        /// Both delegates hand the caller's userObj back along with the result or the error text.
        /// </summary>
        public delegate void LoadSuccessDelegate(Sprite sp, object userObj);
        public delegate void LoadFailureDelegate(string errorMessage, object userObj);
        #endregion

        #region [Property]
        #endregion

        #region [Function]
        #endregion

        #region [Private]
        /// <summary>
        /// assetName is the full asset path. spriteName is the plain file name for the private and
        /// public groups but the full asset path for DownloadRider, and an empty subSpriteName
        /// marks a single-sprite request.
        /// </summary>
        IEnumerator SubDownload(string assetBundleRelativePath, string assetName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            Sprite sp = null;
            yield break;
        }
        #endregion

        #region [Public]
        /// <summary>
        /// Priavtete画像の読(argument: assetBundleName(ディレクトリ名), spriteName, useCache, loadSuccess, loadFailure, userObj)
        /// </summary>
        public void DownloadPrivate(string assetBundleName, string spriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            // Passing string.Empty as the sub-sprite name turns this into a single-sprite call.
            DownloadPrivateMulti(assetBundleName, spriteName, string.Empty, useCache, loadSuccess, loadFailure, userObj);
        }

        /// <summary>
        /// Priavtete画像(マルチ)の読(argument: assetBundleName(ディレクトリ名), spriteName, subSpriteName, useCache, loadSuccess, loadFailure, userObj)
        /// </summary>
        public void DownloadPrivateMulti(string assetBundleName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            //アセットバンドルの参照パス private/[assetBundleName]
            string assetBundleRelativePath = GetPrivateAbRelativePath(assetBundleName.ToLower());

            //アセットの参照パス assets/resources/ab/private/[assetBundleName]/[spriteName]
            string assetRelativePath = string.Format("assets/resources/ab/private/{0}/{1}", assetBundleName, spriteName);

            // Example: ("Icons", "a.png") gives bundle "private/icons" and asset
            // "assets/resources/ab/private/Icons/a.png". The coroutine is not awaited, so this
            // method returns right away.
            StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, spriteName, subSpriteName, useCache, loadSuccess, loadFailure, userObj));
        }

        /// <summary>
        /// アセットバンドルのパス(private/[argument: assetBundleName(ディレクトリ名)])を取得
        /// </summary>
        public static string GetPrivateAbRelativePath(string assetBundleName)
        {
            // This method does not lowercase the name; DownloadPrivateMulti does that before
            // calling it.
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

            // GetPrivateUrl passes the name as given, so "Icons" gives a URL ending in
            // private/Icons, while DownloadPrivateMulti requests "private/icons".
            return url;
        }

        /// <summary>
        /// @@@-[BaseImageAdd]
        /// </summary>
        public void DownloadPublicAdd(string assetBundleName, string spriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            // Same pattern as DownloadPrivate, for the public add group.
            DownloadPublicAddMulti(assetBundleName, spriteName, string.Empty, useCache, loadSuccess, loadFailure, userObj);
        }

        /// <summary>
        /// @@@-[BaseImageAddMulti]
        /// </summary>
        public void DownloadPublicAddMulti(string assetBundleName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            //アセットバンドルの参照パス"public/add/images/[assetBundleName]"
            string assetBundleRelativePath = GetPublicAddAbRelativePath(assetBundleName.ToLower());

            //アセットの参照パス "assets/resources/ab/public/add/images/[assetBundleName]/[spriteName]"
            string assetRelativePath = string.Format("assets/resources/ab/public/add/images/{0}/{1}", assetBundleName, spriteName);

            // Example: ("Event", "bg.png") gives bundle "public/add/images/event" and asset
            // "assets/resources/ab/public/add/images/Event/bg.png".
            StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, spriteName, subSpriteName, useCache, loadSuccess, loadFailure, userObj));
        }

        /// <summary>
        /// アセットバンドルのパス (public/add/images/[assetBundleName])を取得
        /// </summary>
        public static string GetPublicAddAbRelativePath(string assetBundleName)
        {
            // No lowercasing here; only the Multi request method lowers the name.
            return string.Format("public/add/images/{0}", assetBundleName);
        }

        /// <summary>
        /// アセットバンドルのURL (ベースURL + public/add/images/[assetBundleName]/"を取得
        /// </summary>
        public static string GetPublicAddUrl(string assetBundleName)
        {
            //アセットバンドルのパス public/add/images/[assetBundleName]/"
            string assetRelativePath = GetPublicAddAbRelativePath(assetBundleName);
            //ベースURL
            string url = PathManager.GetBaseDownloadingURL();
            //ベースURL + アセットバンドルパス
            url = PathManager.Combine(url, assetRelativePath);

            // The URL is built from the name as passed, without lowercasing.
            return url;
        }

        /// <summary>
        /// @@@-[BaseImage]
        /// </summary>
        public void DownloadPublicBasic(string assetBundleName, string spriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            // Same pattern again, for the public basic group.
            DownloadPublicBasicMulti(assetBundleName, spriteName, string.Empty, useCache, loadSuccess, loadFailure, userObj);
        }

        /// <summary>
        /// @@@-[BaseImage]
        /// </summary>
        public void DownloadPublicBasicMulti(string assetBundleName, string spriteName, string subSpriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            //アセットバンドルの参照パス"public/basic/images/[assetBundleName]"
            string assetBundleRelativePath = GetPublicBasicAbRelativePath(assetBundleName.ToLower());

            //アセットの参照パス "assets/resources/ab/public/basic/images/[assetBundleName]/[spriteName]"
            string assetRelativePath = string.Format("assets/resources/ab/public/basic/images/{0}/{1}", assetBundleName, spriteName);

            // Example: ("global", "CharaSlot.png", "c1") gives bundle "public/basic/images/global"
            // and asset "assets/resources/ab/public/basic/images/global/CharaSlot.png", with "c1"
            // as the sub-sprite.
            StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, spriteName, subSpriteName, useCache, loadSuccess, loadFailure, userObj));
        }

        /// <summary>
        /// アセットバンドルのパスを取得 (public/basic/images/[assetBundleName])
        /// </summary>
        public static string GetPublicBasicAbRelativePath(string assetBundleName)
        {
            // Same shape as the add group, with "basic" in place of "add".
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

            // The URL is base URL plus the basic-group bundle path, with the name not lowercased.
            return url;
        }

        /// <summary>
        /// @@@-[Card]
        /// </summary>
        /// <param name="subspriteName">SubSprite Character Name</param>
        public void DownloadCard(string subspriteName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            //@@@-[ファイル名] [CharaSlot] [Global.png]
            //[BaseImage]→[global]→*.png(Sprite)

            DownloadPublicBasicMulti("global", "CharaSlot.png", subspriteName, useCache, loadSuccess, loadFailure, userObj);
        }

        /// <summary>
        /// @@@-[Rider]
        /// </summary>
        public void DownloadRider(string type, string id, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
            // Unlike the other groups, the id is not lowercased for the bundle path.
            string assetBundleRelativePath = GetRiderAbRelativePath(id);
            // In the format, {1} is id and {0} is type, e.g. ("icon", "1001") gives
            // ".../character/1001/icon_1001.png".
            string assetRelativePath = string.Format("assets/artwork/resources/ab/private/character/{1}/{0}_{1}.png", type, id);
            // The full asset path is passed as both assetName and spriteName, and the sub-sprite
            // name is empty.
            StartCoroutine(SubDownload(assetBundleRelativePath, assetRelativePath, assetRelativePath, string.Empty, useCache, loadSuccess, loadFailure, userObj));
        }

        /// <summary>
        /// Gives the same "private/character/{id}" form that Char3dAssetLoader.GetAbUrl uses for
        /// its relative part.
        /// </summary>
        public static string GetRiderAbRelativePath(string assetBundleName)
        {
            return string.Format("private/character/{0}", assetBundleName);
        }

        /// <summary>
        /// @@@-[AdvBg]
        /// </summary>
        public void DownloadAdvBg(string assetName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
        }

        /// <summary>
        /// Returns an empty string for any input.
        /// </summary>
        public static string GetAdvBgAbRelativePath(string assetBundleName)
        {
            return string.Empty;
        }

        /// <summary>
        /// @@@-[AdvChar]
        /// </summary>
        public void DownloadAdvChar(string assetName, bool useCache, LoadSuccessDelegate loadSuccess, LoadFailureDelegate loadFailure, object userObj)
        {
        }

        /// <summary>
        /// Returns an empty string for any input.
        /// </summary>
        public static string GetAdvCharAbRelativePath(string assetBundleName)
        {
            return string.Empty;
        }
        #endregion
    }
}
