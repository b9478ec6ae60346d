/*
 * Stores series keyed by id and lists the series whose icon_id is nonzero, treating an icon_id of
 * 0 as having no icon.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Model;

namespace App
{
    public class SeriesData : BaseData<int, Series, Series>
    {
        protected override void AddModel(Series model)
        {
            dictionary.Add( model.id, model );
        }

        /// <summary>
        /// 所属シリーズアイコンが実装済みのシリーズマスターリストを返す
        /// </summary>
        public List<Series> GetValidIconIdSeriesList()
        {
            return GetList().FindAll( ( SeriesData ) => SeriesData.icon_id != 0);
        }
    }

}
