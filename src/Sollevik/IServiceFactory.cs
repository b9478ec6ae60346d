namespace Sollevik
{
	/// <summary>
	/// サービスをファクトリメソッドで生成する
	/// </summary>
	public interface IServiceFactory
	{
		/// <summary>
		/// サービスを生成する
		/// </summary>
		/// <returns>[portable]サービスオブジェクト</returns>
		T GetService<T>();
	}
}
