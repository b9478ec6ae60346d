/*
 * Builds three fixed growth-tree entries, ids 1 to 3, whose name and description are looked up as
 * localized text through LocaleTextManager when the object is constructed.
 */
using App.Model;

namespace App
{
    public class DliverGrowthDetailData : BaseData<long, DliverGrowthDetail, DliverGrowthDetail>
    {
        public DliverGrowthDetailData()
        {
            // 以下、ハードコーディング
            AddModel( new DliverGrowthDetail()
            {
                id = 1,
                name = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_1_NAME" ),
                description = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_1_DESCRIPTION" )
            });
            AddModel( new DliverGrowthDetail()
            {
                id = 2,
                name = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_2_NAME" ),
                description = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_2_DESCRIPTION" )
            });
            AddModel( new DliverGrowthDetail()
            {
                id = 3,
                name = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_3_NAME" ),
                description = Singleton<LocaleTextManager>.Instance.GetText( "DLIVER_GROWTH_TREE_3_DESCRIPTION" )
            });
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated id, so new entries need fresh ids.
        /// </summary>
        protected override void AddModel( DliverGrowthDetail model )
        {
            this.dictionary.Add( model.id, model );
        }
    }
}
