using UnityEngine;

namespace App
{
    // アセットダウンロードのメインデータクラス
    public class AssetLoadData 
    {
        /// <summary>
        /// Holds the load state of a single asset; the paths chosen depend on DataType.
        /// </summary>
        public AssetLoadData assetDownloadData { get; set; }
        public bool UseCache { get; set; }
        public AssetLoadDataType DataType { get; set; }
        public string AdxZipRelativeWithoutExt { get; set; }
        public string AbRelativePath { get; set; }
        public string AssetRelativePath { get; set; }
        public string SubAssetRelativePath { get; set; }
        public string ErrorMessage { get; set; }
        public AssetLoadStatus Status { get; set; }
        public WWW Www { get; set; }

        public virtual string GetInfoText()
        {
            string infoText = string.Empty;

            return infoText;
        }
        
    }

}
