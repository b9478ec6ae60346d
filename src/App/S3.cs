/*
 * Directory and file names used to build S3 paths; PublicBasicDir is the only one ending in a
 * slash, and CommonDir and SoundDir are capitalised while the rest are lowercase.
 */
using UnityEngine;

namespace App
{
    /// <summary>
    /// S3通信用特設ディレクトリ
    /// </summary>
    public struct S3
    {
        public const string BannerDir = "banner";
        /// <summary>
        /// Two levels deep, unlike BannerDir.
        /// </summary>
        public const string BannerGashaDir = "gasha/banner";
        public const string AssetDir = "asset";
        public const string MasterAssetBaseDir = "masterasset";
        public const string CommonDir = "Common";
        public const string SoundDir = "Sounds"; // App内での音楽データディレクトリ
		public const string PublicBasicDir = "public/basic/";									// S3上でpublic環境の項目はこのディレクトリ配下に配置
		public const string MasterAssetPfSuffix = "Master";									// プラットフォーム差分を含むMasterファイルに付くパスフィックス
		public const string MasterAssetName = "master";											// OTA用マスターファイル名

	}
}
