/*
 * Holds what one ADX sound download needs: the zip path without its extension, the loaded play
 * data, and callbacks that receive that data or an error message.
 */
using System;

namespace App
{
    public class AdxAssetDownloadData : AssetDownloadData
    {
        // ダウンロード成功Callback
        public Action<AdxPlayData> DownloadAndLoadAdxAssetSuccessCallback { get; set; }
        // ダウンロード失敗Callback
        public Action<string> DownloadAndLoadAdxAssetFailureCallback { get; set; }

        public string AdxZipRelativeWithoutExt { get; set; }
        public AdxPlayData AdxPlayData { get; set; }

        /// <summary>
        /// Adds nothing to the base text, which is currently empty.
        /// </summary>
        public override string GetInfoText()
        {
            string infoText = base.GetInfoText();
            return infoText;
        }
    }
}
