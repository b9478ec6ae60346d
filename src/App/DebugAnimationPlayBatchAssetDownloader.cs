/*
 * Queues the listed bundles for batch download, each under public/basic, so the single entry
 * becomes public/basic joined with ss/main.
 */
using System.Collections;


namespace App
{
	// アニメーションプレイヤーで使うアセットのダウンロード
	public class DebugAnimationPlayBatchAssetDownloader : BatchAssetDownloader
	{
		// ダウンロードするアセット一覧
		private string[] abList = new string[]
		{
			"ss/main",
		};

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);

			foreach (string ab in this.abList)
			{
				string path = PathManager.Combine("public/basic", ab);
				this.downloadAssetBundleNames.Add(path);
			}
		}
	}
}
