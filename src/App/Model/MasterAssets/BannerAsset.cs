/*
 * Binds the Banner master asset to its load-all endpoint and to a response holding a Banner array.
 */
using App.Service;

namespace App.Model.MasterAssets
{
    [Master("/master/loadall/banner", typeof(CommonResponse<Banner[]>))]
    public class BannerAsset : MasterAssetBase<Banner>
    {
    }
}
