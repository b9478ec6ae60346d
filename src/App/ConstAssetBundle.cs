/*
 * Asset bundle constants: project directory paths, the build output folder, database and file-list
 * names, format version numbers and the number of parallel downloads.
 */
namespace App
{
	// アセットバンドル関連の定義
	public struct ConstAssetBundle
	{
		public const string Signature			= "AB";					// 署名接頭辞
		public const string AbDir				= "Assets/Resources/AB";											// ABディレクトリ名
		public const string ArtDir              = "Assets/ArtWork";                                                 // アートディレクトリ
		/// <summary>
		/// Equals ArtDir followed by /Resources/AB, but the two are separate literals, so changing
		/// ArtDir leaves this path as it is.
		/// </summary>
		public const string ArtAbDir            = "Assets/ArtWork/Resources/AB";                                    // アートAbディレクトリ
		public const string MasterAbDir			= "Assets/Data/Resources/Master";									// マスターデータAbディレクトリ名
		public const string OutputDir			= "AssetBundles";													// アセットバンドルのビルド出力先
		/// <summary>
		/// Ends with a slash, so DbFileName can be appended directly.
		/// </summary>
		public const string DbPath				= "RiderAssetDB/";													// DBファイル格納先
		public const string DbFileName			= "AssetDataList.db";												// データベースファイル
		public const string AbFileListName		= "AbFileList";														// ゲーム起動時に生成されるAshFile
		public const int	UnityAbVersion		= 1;																//Unity用バージョン

		public const uint AssetManageFormatVersion = 1;															// AssetManage機能自体のフォーマットバージョン、現状バージョンは1.0固定、修正がある可能性があるためuint型
		public const string CipherKey = "YOUR_ASSET_CIPHER_KEY";									// アセットファイルCipher化Key

		//同時ダウンロード数
		public const int ParallelDownloadNum = 5;
	}
}
