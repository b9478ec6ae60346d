namespace App.Service
{
	/// <summary>
	/// Chap01専用のVoidなHttpClient
	/// キャッシュ機構が壊れていると思われるので」すべてアクセスするたびに取る
	/// </summary>
	public class VoidHttpClient : HttpClient
	{
		public VoidHttpClient( string path ) : base( path ) { }

		/// <summary>
		/// キャッシュが存在しているか判定するメソッドを上書きしてfalseを返す
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		protected override bool HasCache( string path )
		{
			return false;
		}

		/// <summary>
		/// キャシュをクリアするメソッドを上書き化、定時処理の削除
		/// </summary>
		protected override void ClearCache()
		{
		}
	}
}
