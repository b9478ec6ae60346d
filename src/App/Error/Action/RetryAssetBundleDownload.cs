/*
 * Retries a failed bundle download. Run hands the operation to InitializeParams and runs
 * StartRetry. The Retry override clears the bundle's stored error, downloads it again through
 * AssetDownloadService in retry mode, and keeps the outcome in isError for IsError to return.
 */
using System.Collections;
using App.Core;

namespace App.Error.Action
{
    public class RetryAssetBundleDownload : ActionRetryBase
    {
        IDownloadOperation retryOperation;

        /// <summary>
        /// Starts true, so failure is reported until a retry succeeds.
        /// </summary>
        bool isError = true;
        public RetryAssetBundleDownload()
        {
        }

        public override IEnumerator Run(IDownloadOperation op)
        {
            InitializeParams(op);
            yield return Coroutine.BeginCoroutine(StartRetry());
        }

        protected override IEnumerator Retry()
        {
            yield return Coroutine.BeginCoroutine(base.Retry());
            var bundleName = downloadOperation.GetAssetBundleName();
            AssetBundleManager.ClearDownloadError(bundleName);


            Resource.AssetDownloadService service = new Resource.AssetDownloadService();
            var res = new CoroutineResponse<IDownloadOperation>();
            downloadOperation.ResetErrorData();
            // In retry mode, Download fills res even for a failed operation and skips the common
            // error routine.
            yield return Coroutine.BeginCoroutine(service.Download(bundleName, "", null, null, res, false, false, true));
            if (res.Value == null)
            {
                isError = true;
                yield break;
            }
            retryOperation = res.Value;

            // On success the original operation is refreshed, and its own error state decides
            // isError.
            if (!retryOperation.IsError())
            {
                downloadOperation.Update();
                isError = downloadOperation.IsError();
            }
            else
            {
                isError = true;
            }
        }

        protected override bool IsError()
        {
            return isError;
        }
    }
}
