/*
 * Queues every asset bundle that AssetBundleManager knows about, plus every ADX in the CRC check
 * list, and downloads them all through BatchAssetDownloadService while reporting progress.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Resource;
using UI.Module.Common;

namespace App
{
    // 全アセットバンドルとADXをダウンロードするローダー
    public class LoadAllBatchAssetDownloader : BatchAssetDownloader
    {
        private ErrorPopup errorPopup;

        public override void Initialize(Hashtable sceneParams)
        {
            base.Initialize(sceneParams);

            foreach (string abName in AssetBundleManager.GetAllAssetBundleNames())
            {
                this.downloadAssetBundleNames.Add(abName);
            }

            AddAdxData();
        }

        /// <summary>
        /// Waits for caching first, then lets the service handle the whole list. Progress is now /
        /// all, so 30 of 120 gives 0.25. FinishAll runs after the service coroutine ends.
        /// </summary>
        protected override IEnumerator DownloadRoutine()
        {
            yield return StartCoroutine(WaitForCachingReady());
            BatchAssetDownloadService service = new BatchAssetDownloadService(this.downloadAssetBundleNames, this.downloadAdxNames);
            yield return StartCoroutine(service.Process((now, all) =>
            {
                this.loadedNum = now;
                this.ProgressCallback(now / (float)all);
            }, this.FailureCallback));
            this.FinishAll();
        }

        private void AddAdxData()
        {
            IDictionary<string, string> adxResourceList = Singleton<ResourceManager>.Instance.AdxAssetLoader.GetCrcCheckList();
            foreach (string key in adxResourceList.Keys)
            {
                // Drops the extension from each check list key, so "bgm/a.zip" becomes "bgm/a"; a
                // key with no extension is unchanged.
                string adxName = key.Substring(0, key.Length - Path.GetExtension(key).Length);
                this.downloadAdxNames.Add(adxName);
            }
        }
    }
}
