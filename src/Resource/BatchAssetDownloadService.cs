/*
 * Downloads a set of asset bundles and Adx files one after another, reporting progress through a
 * callback. Process builds a queue of download coroutines, skipping bundles already cached, then
 * starts them in turn from a frame-by-frame loop. The shared fields hasError and isWorking let a
 * bundle failure callback stop the loop. Adx downloads log their failures themselves and do not
 * stop the batch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using App.Core;

namespace Resource
{
    /// <summary>
    /// Download service.
    /// ※使用する場合，リソースの項目を彩度で区別して管理すること
    /// </summary>
    public class BatchAssetDownloadService
    {
        /// <summary>
        /// Bundle names to fetch; duplicates are dropped when Process builds its queue.
        /// </summary>
        public List<string> TargetBudnleNames { get; set; }
        /// <summary>
        /// Adx paths to fetch; these are queued even when a cached copy exists, since the Adx
        /// download is called with useCache false.
        /// </summary>
        public List<string> TargetAdxNames { get; set; }

        /// <summary>
        /// Set by a bundle failure callback while a batch runs; the main loop checks it each frame
        /// and stops.
        /// </summary>
        private bool hasError;
        /// <summary>
        /// True from the start of Process until its loop ends; a failure callback only sets
        /// hasError while this is true.
        /// </summary>
        private bool isWorking;
        /// <summary>
        /// How many downloads may run at once; with 1 each download finishes before the next one
        /// starts.
        /// </summary>
        private int asyncNum = 1;

        public BatchAssetDownloadService(List<string> targetAssetNames, List<string> targetAdxNames)
        {
            TargetBudnleNames = targetAssetNames;
            TargetAdxNames = targetAdxNames;

            hasError = false;
            isWorking = false;
        }

        /// <summary>
        /// Coroutine that runs the whole batch; onProcess gets (finished count, total) once per
        /// frame, and onFail gets each bundle failure as an ErrorCode.
        /// </summary>
        public IEnumerator Process( Action<int, int> onProcess
                                  , Action<ErrorCode> onFail = null
                                  , bool unload = false)
        {
            // Reset both flags so a new run does not inherit the stop from an earlier one.
            hasError = false;
            isWorking = true;

            var assetService = new AssetDownloadService();
            var adxService = new AdxDownloadService();

            var loadList = new List<IEnumerator>();
            // Example: names ["a","a","b"] with "b" already cached queue one download, for "a"
            // only.
            foreach (var assetName in TargetBudnleNames.Distinct())
            {
                if (!AssetBundleManager.IsCached(assetName))
                {
                    loadList.Add(assetService.DownloadOnly( assetName
                                                         , null
                                                         , (s) =>
                                                          {
                                                              if (isWorking)
                                                              {
                                                                  hasError = true;
                                                              }
                                                              if (onFail != null)
                                                              {
                                                                  onFail(AppError.WWWError2ErrorCode(s));
                                                              }
                                                          }
                                                         , true
                                                         , unload
                                                          )
                                 );
                }
            }
            foreach (var adxName in TargetAdxNames.Distinct())
            {
                loadList.Add(adxService.Download(adxName, false));
            }

            // With nothing to download the coroutine ends without calling onProcess.
            if (loadList.Count == 0)
                yield break;

            var downloadingList = new List<IEnumerator>();
            var allNum = loadList.Count;
            var loadedNum = 0;
            var e = loadList.GetEnumerator();
            // loadedNum only grows in the completion callbacks, so the loop ends once every queued
            // download has reported back, or earlier on hasError.
            while (loadedNum < loadList.Count)
            {
                if (hasError)
                {
                    break;
                }

                // Called before new downloads start, so for 4 downloads the first call is (0, 4),
                // and the loop stops as soon as loadedNum reaches 4.
                onProcess(loadedNum, allNum);

                // Fills the free slots up to asyncNum, taking the next queued coroutine each time
                // until the queue runs out.
                while (downloadingList.Count < asyncNum && e.MoveNext())
                {
                    var current = e.Current;
                    downloadingList.Add(current);
                    var wait = App.Core.Coroutine.WaitAndCallback(current, (finishCoroutine) =>
                    {
                        // The finished coroutine leaves the running list, which frees its slot for
                        // the next frame.
                        downloadingList.Remove(finishCoroutine);
                        loadedNum++;
                    });
                    // Downloads run on the ResourceManager instance; this loop only watches the
                    // counters.
                    App.Core.Coroutine.BeginCoroutine(wait, Singleton<ResourceManager>.Instance);
                }

                // Waits a frame between checks, so at most one round of new downloads starts per
                // frame.
                yield return new WaitForEndOfFrame();
            }

            isWorking = false;
        }
    }
}
