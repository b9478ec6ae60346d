/*
 * Stores banners keyed by their id; a second banner with the same id makes Dictionary.Add throw.
 */
using App.Model;
using UnityEngine;   
   
namespace App
{
    /// <summary>
    /// バナーに登録済みのデータ.
    /// </summary>
    public class BannerData : BaseData<int, Banner, Banner> {
        
        protected override void AddModel( Banner model ) {
            this.dictionary.Add( model.id, model );
        }
    }
}
