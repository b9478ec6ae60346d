/*
 * Stores book units keyed by unit_id and returns the entries whose StartDate–EndDate window
 * AppTime.IsDateInRange accepts, ordered by priority, optionally narrowed to the required ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using App.Model;

namespace App
{
    public class BookUnitData : BaseData<long, BookUnit, BookUnit>
    {
        protected override void AddModel(BookUnit model)
        {
            dictionary.Add( model.unit_id, model );
        }

        // 全てのアクティブリストを取得する
        public List<BookUnit> GetActiveList()
        {
            List<BookUnit> list = GetList().FindAll( bookUnit => App.Util.AppTime.IsDateInRange( bookUnit.StartDate, bookUnit.EndDate ) );
            // The comparison swaps its operands so the sort is descending: priorities 1, 5, 3 come
            // out as 5, 3, 1.
            list.Sort( delegate( BookUnit bookUnit1, BookUnit bookUnit2) {
                return bookUnit2.priority.CompareTo( bookUnit1.priority );
            });

            return list;
        }

        // 図鑑達成に必要なアクティブリストを取得する
        public List<BookUnit> GetRequiredList()
        {
            // FindAll keeps the descending priority order of the active list.
            return GetActiveList().FindAll( bookUnit => bookUnit.required );
        }

    }
}
