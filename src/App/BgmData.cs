/*
 * Holds the battle BGM table keyed by id and answers two questions over it: whether an id names a
 * usable track, and which tracks are defaults. The default list is built on first request from
 * GetList, filtered by IsDefault and ordered by ascending priority, then cached until InitInner
 * drops it.
 */
namespace App
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// バトルBGMテーブル
	/// </summary>
	public class BgmData : BaseData<int, Model.Bgm, Model.Bgm>
	{
		protected List<Model.Bgm> defaultBgmList;             // デフォルトBGMのリスト
		
		/// <summary>
		/// Dropping the cached list here makes the next GetDefaultBgmList call rebuild it from the
		/// table as it then stands.
		/// </summary>
		protected override void InitInner()
		{
			if (defaultBgmList != null)
			{
				defaultBgmList = null;
			}
		}

        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
		protected override void AddModel(Model.Bgm model)
		{
			this.dictionary.Add(model.id, model);
		}
		
		/// <summary>
		/// 指定されたBGMが有効なものかどうか
		/// </summary>
		/// <param name="id">指定ID</param>
		/// <returns>true=使用可能、false=使用不可能</returns>
		public bool IsEnableId(int id)
		{
			// Id 0 is rejected before any lookup, so it always counts as unusable even if a row
			// with id 0 were loaded.
			if (id == 0)
			{
				return false;
			}
			return GetByKey(id) != null;
		}
		
		/// <summary>
		/// デフォルトBGMリストを取得
		/// </summary>
		/// <returns>デフォルトBGMリスト</returns>
		public List<Model.Bgm> GetDefaultBgmList()
		{			
			if (defaultBgmList == null)
			{
				// OrderBy is stable, so rows with equal priority keep the order GetList gave them.
				defaultBgmList = GetList().FindAll( bgm => bgm.IsDefault()).OrderBy( b => b.priority).ToList();
			}
			return defaultBgmList;
		}
		
		/// <summary>
		/// デフォルトBGMを取得
		/// </summary>
		/// <returns>デフォルトBGM</returns>
		public Model.Bgm GetDefaultBgm()
		{
			List<Model.Bgm> list = GetDefaultBgmList();
			if (list.Count == 0)
			{
				UnityEngine.Debug.LogError("Default BGM is not exist");
				return null;
			}
			// The list is sorted by ascending priority, so this is the lowest value; priorities 3,
			// 1, 2 give the row with 1.
			return list[0];
		}
	}
}
