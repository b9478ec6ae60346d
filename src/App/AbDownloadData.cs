/*
 * Holds what one asset-bundle download needs beyond the shared status fields: the bundle's
 * relative path, its pending load request, and the callbacks for success and failure.
 */
using UnityEngine;

namespace App
{
    public class AbDownloadData : AssetDownloadData
    {
        // ダウンロード成功Callback
        public DownloadAbSuccessDelegate DownloadAbSuccessCallback { get; set; }
        // ダウンロード失敗Callback
        public DownloadAbFailureDelegate DownloadAbFailureCallback { get; set; }

        public string AbRelativePath { get; set; }
        public AssetBundleRequest AssetBundleRequest { get; set; }

        /// <summary>
        /// Adds nothing to the base text, so this returns whatever the base returns.
        /// </summary>
        public override string GetInfoText()
        {
            string infoText = base.GetInfoText();
            return infoText;
        }
    }
}
