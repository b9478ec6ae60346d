/*
 * Locale text file constants: a path without extension, the .txt extension, and a cipher key.
 */
namespace App
{
	public struct LocaleText
	{
		public const string DataTextFileName = "Locale/locale_text_list";	// 言語テキストデータファイル

		public const string Extension       = ".txt";						// 拡張子

		public const string CipherKey		= "YOUR_LOCALE_CIPHER_KEY";													// 言語テキストにかけるCipher化Key
	}
}
