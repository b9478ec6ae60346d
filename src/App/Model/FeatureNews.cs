namespace App.Model
{
	/// <summary>
	/// フィーチャーニュース定義ファイル。
	/// </summary>
	public class FeatureNews : ModelBase
	{
		public string img_path;	// バナー画像の置き場のURL
        public string description;    // 説明文
	}
}
