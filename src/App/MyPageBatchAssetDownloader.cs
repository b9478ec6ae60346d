/*
 * Queues the three my page bundles under public/basic, and times the batch with TimeReportManager
 * when the game has not yet reached my page.
 */
using System.Collections;

using App.Util;

namespace App
{
    // マイページで使うアセットのダウンローダー
    public class MyPageBatchAssetDownloader : BatchAssetDownloader
    {
        // ダウンロードするアセット一覧
        private string[] abList = new string[]
        {
            "images/global",
            "images/questselect",
            "ss/main",
        };

        public override void Initialize(Hashtable sceneParams)
        {
            base.Initialize(sceneParams);

            // Timing starts only before my page is first reached, which is the normal launch path.
            if (!Singleton<GameManager>.Instance.IsReachMypage)
            {
                // 通常起動時の計測開始
                Singleton<TimeReportManager>.Instance.Record("BatchAssetDownload", string.Empty, null);
            }

            foreach (string ab in this.abList)
            {
                string path = PathManager.Combine("public/basic", ab);
                this.downloadAssetBundleNames.Add(path);
            }
        }

        /// <summary>
        /// Ends the timing under the same key, and with the same condition, that Initialize used to
        /// start it.
        /// </summary>
        protected override void FinishAll()
        {
            base.FinishAll();

            if (!Singleton<GameManager>.Instance.IsReachMypage)
            {
                Singleton<TimeReportManager>.Instance.Finish("BatchAssetDownload");
            }
        }
    }
}
