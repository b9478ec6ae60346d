namespace App
{
	/// <summary>
	/// 管理クラス用インターフェース
	/// </summary>
	/// <typeparam name="TModel"></typeparam>
	public interface IData<TModel> where TModel : Model.ModelBase
	{
		/// <summary>
		/// 配列をDictionaryに詰め替え
		/// </summary>
		/// <param name="array"></param>
		void InitFromArray(TModel[] array);
	}

	/// <summary>
	/// Keyed lookup for data classes built with the single-parameter form above.
	/// </summary>
	public interface IData<TKey, TValue>
	{
		/// <summary>
		/// Dictionaryから値を返す
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		TValue GetByKey(TKey key);
	}
}
