/*
 * Holds the relative path of the app version text file.
 */
namespace App
{
	// アプリ名
	public struct RiderApp
	{
		public const string VersionTextPath = "AppVer/AppVer.txt";
	}
}
