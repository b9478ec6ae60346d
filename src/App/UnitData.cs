/*
 * Unit table keyed by id, split into riders (units where IsEnemy is false) and enemies. Each split
 * list is built from GetList on its first request and stored in a field. Every later call returns
 * that same list instance, so a caller that modifies it alters what every other caller receives.
 */
namespace App
{
    using System.Collections.Generic;

    public class UnitData : BaseData<long, Model.Unit, Model.Unit>
    {
        protected List<Model.Unit> riderList;					// ライダーのリスト
		protected List<Model.Unit> enemyList;					// 敵のリスト
		
		protected override void AddModel(Model.Unit model)
		{
            this.dictionary.Add(model.id, model);
        }
		
		// ライダー一覧を取得する
		public List<Model.Unit> GetRiderList()
		{
			if (riderList == null)
			{
				List<Model.Unit> unitList = GetList();				
				this.riderList = unitList.FindAll(unit => {
					return !unit.IsEnemy();
				});				
			}
			return this.riderList;
		}
		
		// コンボ種別ごとのライダー一覧を取得する
		public List<Model.Unit> GetRiderListByComboCategoly(int combo_category)
		{
			List<Model.Unit> list = GetRiderList();
			// The category filters build a new list on each call from the cached split, so
			// modifying their result leaves the cache unchanged.
			return list.FindAll(unit => {
				return unit.combo_category == combo_category;
			});
		}
		
		// 敵一覧を取得する
		public List<Model.Unit> GetEnemyList()
		{
			if (enemyList == null)
			{
				List<Model.Unit> unitList = GetList();				
				this.enemyList = unitList.FindAll(unit => {
					return unit.IsEnemy();
				});				
			}
			return this.enemyList;
		}
		
		// コンボ種別ごとの敵一覧を取得する
		public List<Model.Unit> GetEnemyListByComboCategoly(int combo_category)
		{
			List<Model.Unit> list = GetEnemyList();
			return list.FindAll(unit => {
				return unit.combo_category == combo_category;
			});
		}
    }
}
