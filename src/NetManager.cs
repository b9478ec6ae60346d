/*
 * Shared network helper that appends the build revision to URLs and loads images. One path
 * downloads straight into a UI Image; the other caches textures as PNG files in Unity's temporary
 * cache folder, named by the MD5 of the full URL, and loads them from there on later calls.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 通信管理クラス
/// </summary>
public class NetManager : Singleton<NetManager>
{
    /// <summary>
    /// サーバーホスト指定フォーマット
    /// </summary>
    private const string ServerUriFormat = "http://{0}/";

    public const string PlatformIos = "ios";
    public const string PlatformAndroid = "android";

    public string GerUrlWithRevision(string url)
    {
        // "a/b.txt" becomes "a/b.txt?revision=<rev>" and "a?x=1" becomes "a?x=1&revision=<rev>".
        var separator = (url.Contains("?")) ? "&" : "?";
        url = url + separator + "revision=" + App.Util.Versions.Revision;
        return url;
    }

    public void Initialize()
    {
        // Keeps this object alive across scene loads.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Shared by all calls and used only to turn URLs into cache file names.
    /// </summary>
    private static MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

    private System.Collections.IEnumerator SubDownloadImageFromS3(string url, Image image, DownloadFromS3SuccessDelegate downloadFromS3Success, DownloadFromS3FailureDelegate downloadFromS3Failure)
    {
        url = GerUrlWithRevision(url);
        var www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // The sprite covers the whole downloaded texture.
            var _tex = www.texture;
            // A missing texture and a destroyed or null Image both report "texture is empty".
            if (_tex != null && image != null)
            {
                var rect = new Rect(0, 0, _tex.width, _tex.height);
                var sprite = Sprite.Create(_tex, rect, Vector2.zero);
                // The colour is reset to white so the sprite is shown untinted.
                image.color = Color.white;
                image.sprite = sprite;
                if (downloadFromS3Success != null)
                {
                    downloadFromS3Success();
                }
            }
            else if (downloadFromS3Failure != null)
            {
                downloadFromS3Failure("texture is empty");
            }
        }
        else if (downloadFromS3Failure != null)
        {
            downloadFromS3Failure(www.error);
        }
        // Disposed by hand here, because this WWW is not in a using block.
        www.Dispose();
        www = null;
    }

    /// <summary>
    /// 指定されたURLから画像をダウンロードし、Imageでセットされたものに描画する
    /// </summary>
    public void DownloadImageFromS3(string url, Image image, DownloadFromS3SuccessDelegate downloadFromS3Success = null, DownloadFromS3FailureDelegate downloadFromS3Failure = null)
    {
        StartCoroutine(SubDownloadImageFromS3(url, image, downloadFromS3Success, downloadFromS3Failure));
    }

    /// <summary>
    /// 指定したURLからImageを取得する.
    /// Webキャッシュがない場合はキャッシュして取得する
    /// </summary>
    /// <param name="url">WebサーバのImageURL</param>
    /// <param name="onSuccess">取得成功時に呼ばれるイベント</param>
    public void GetSpriteFromWebOrCache(string url, System.Action<Sprite> onSuccess)
    {
        StartCoroutine(GetTextureFromWebOrCache(url, tex =>
        {
            // A pivot of Vector2.zero puts the sprite's origin at its bottom-left corner.
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            onSuccess(sprite);
        }));
    }

    /// <summary>
    /// 指定したURLからTextureを取得する.
    /// Webキャッシュがない場合はキャッシュして取得する
    /// </summary>
    /// <param name="url">WebサーバのImageURL</param>
    /// <param name="onSuccess">取得成功時に呼ばれるイベント</param>
    public System.Collections.IEnumerator GetTextureFromWebOrCache(string url, System.Action<Texture2D> onSuccess, System.Action<string> onFailure = null)
    {
        // The revision is added before hashing, so a new revision produces a different cache file,
        // and files for the old revision stay on disk.
        url = GerUrlWithRevision(url);

        var separator = Path.DirectorySeparatorChar;
        // アクセスするURLからMD5値を算出し、ファイル名とする
        var cacheFile = System.BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding("UTF-8").GetBytes(url))).Replace("-", string.Empty);
        // キャッシュされていたら先頭8文字でフォルダを指定
        var cacheDir = Application.temporaryCachePath + separator + "Images" + separator + cacheFile.Substring(0, 8);
        // The path has the form Images/<first 8 hex digits>/<all 32 hex digits of the hash>.
        var cachePath = cacheDir + separator + cacheFile;

        var isUseCache = File.Exists(cachePath) ? true : false;
        var loadPath = isUseCache ? "file://" + cachePath : url;

        using (var www = new WWW(loadPath))
        {
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                // キャッシュを利用していない場合はキャッシュして表示
                if (!isUseCache)
                {
                    // The texture is re-encoded as PNG, so the cached bytes can differ from the
                    // downloaded ones.
                    var data = www.texture.EncodeToPNG();
                    this.WriteImage(cacheDir, cachePath, data);
                }
                // 生成した画像を表示
                onSuccess(www.texture);
            }
            else
            {
                if (onFailure != null)
                {
                    // Network and local-file errors both report this same message.
                    onFailure("image cache is empty");
                }
            }
        }
    }

    /// <summary>
    /// ローカルにファイル書き込みを行います
    /// </summary>
    /// <param name="path">ディレクトリパス</param>
    /// <param name="data">画像データ</param>
    private void WriteImage(string dir, string path, byte[] data)
    {
        // Errors are only logged, so onSuccess is still called when caching fails.
        try
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(data, 0, data.Length);
            }
        }
        catch (System.Exception exception)
        {
            Debug.LogError(exception.Message);
            Debug.LogError(exception.StackTrace);
        }
    }

    public delegate void DownloadFromS3SuccessDelegate();
    public delegate void DownloadFromS3FailureDelegate(string errorMessage);
}
