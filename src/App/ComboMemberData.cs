/*
 * Groups combo members into one list per combo_id and answers membership questions between units
 * and combos. A member matches a unit either directly by unit id or by combo category, where only
 * units of rarity 3 or higher count. GetComboIdsByUnits combines GetComboIdByUnitId and
 * IsIncludeComboMember to split the combos touched by a set of units into those whose every member
 * is covered and those with members missing.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Model;


namespace App
{
    public class ComboMemberData : BaseData<int, List<ComboMember>, ComboMember>
    {
        /// <summary>
        /// Both IsIncludeComboMember and GetUnitsByComboMember apply this threshold only to
        /// category members; a unit named directly counts at any rarity.
        /// </summary>
        private const int BorderRarity = 3; // レア度この値以上でコンボ発動に貢献する
        
        /// <summary>
        /// 指定したユニットが属している全てのComboMemberを取得
        /// </summary>
        /// <param name="unit_id"></param>
        /// <returns></returns>
        public List<List<ComboMember>> GetComboMemberByUnitId(long unit_id)
        {
            List<List<ComboMember>> result = new List<List<ComboMember>>();
            List<int> comboids = GetComboIdByUnitId(unit_id);
            foreach (int comboid in comboids )
            {
                result.Add(GetByKey(comboid));
            }

            return result;
        }


        /// <summary>
        /// 指定したユニットがメンバーにいるComboIdをすべて取得
        /// </summary>
        public List<int> GetComboIdByUnitId(long unit_id)
        {
            // The break after the first matching member means each combo id is added at most once
            // per call, even when the unit satisfies several members of that combo.
            List<List<ComboMember>> comboMembersList = GetList();
            List<int> resultComboIds = new List<int>();
            foreach (var comboMembers in comboMembersList)
            {    
                foreach ( var data in comboMembers)
                {
                    if( IsIncludeComboMember( data, unit_id ) )
                    {
                        resultComboIds.Add(data.combo_id);
                        break;  //このComboについては所属判定は不要
                    }
                }
               
            }

            return resultComboIds;
        }


        /// <summary>
        /// 指定したComboMemberに指定したユニットが属しているか?
        /// </summary>
        /// <param name="member"></param>
        /// <param name="unit_id"></param>
        /// <returns></returns>
        public bool IsIncludeComboMember(ComboMember member, long unit_id)
        {
            // Unit members compare target_id with the unit id; category members need the unit's
            // record, a rarity of at least BorderRarity and a matching combo_category. Any other
            // target_type, or a unit that is not found, gives false. For example, a rarity 2 unit
            // in category 7 does not match a category 7 member.
            switch (member.target_type)
            {
                case (int)ComboMember.ComboMemberType.Unit:
                    if (member.target_id == unit_id)
                    {
                        return true;
                    }
                    break;
                case (int)ComboMember.ComboMemberType.Category:
                    Unit unit = Data.Unit.GetByKey(unit_id);
                    if ( unit != null ) //資料に無くて元IDだけ登録とかもありうるためnullチェック
                    {
                        if ( unit.rarity >= BorderRarity &&
                            member.target_id == unit.combo_category)
                        {
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Members sharing a combo_id end up in the same list, in the order they are added.
        /// </summary>
        protected override void AddModel(ComboMember model)
        {
            List<ComboMember> list;
            if (!dictionary.TryGetValue(model.combo_id, out list))
            {
                list = new List<ComboMember>();
                dictionary.Add(model.combo_id, list);
            }
            list.Add(model);
        }

        /// <summary>
        /// ComboMemberデータからそれに対応するUnitを取得
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public List<App.Model.Unit> GetUnitsByComboMember(App.Model.ComboMember member)
        {
            List<App.Model.Unit> result = new List<Unit>();
            // Mirrors IsIncludeComboMember: a unit member yields that unit if Data.Unit finds it,
            // a category member yields the category's units of rarity BorderRarity and above, and
            // any other type leaves the list empty.
            switch (member.target_type)
            {
                case (int)ComboMember.ComboMemberType.Unit:
                    App.Model.Unit unit = Data.Unit.GetByKey(member.target_id);
                    if (unit != null)
                    {
                        result.Add(unit);
                    }
                    break;
                case (int)ComboMember.ComboMemberType.Category:
                    List<App.Model.Unit> units = Data.Unit.GetRiderListByComboCategoly((int)member.target_id);

                    result = units.FindAll(unit1 => unit1.rarity >= BorderRarity);
                    break;
            }

            return result;
        }

        /// <summary>
        /// ユニットのリストからComboMemberのリストを取得
        /// </summary>
        public void GetComboIdsByUnits(List<App.Model.Unit> unitList, 
            List<int> validComboIdList, Dictionary<int, List<ComboMember>> invalidComboIdDic = null )
        {
            // On null arguments the output list is left as it was, not cleared.
            if ( unitList == null || validComboIdList == null )
            {
                Debug.LogErrorFormat("units or validComboIds is null!");
                return;
            }
            // validComboIdList is output only and is reset here. invalidComboIdDic is not cleared,
            // so ids already in it from an earlier call count as checked and are skipped.
            validComboIdList.Clear();

            foreach ( var unit in unitList )
            {
                if (unit == null)
                {
                    continue;
                }

                // Membership is tested with resource_unit_id, not the unit's own id.
                List<int> comboIdList = Data.ComboMember.GetComboIdByUnitId(unit.resource_unit_id);

                foreach ( var comboId in comboIdList )
                {
                    //既に検査済みのIDは飛ばす
                    if ( validComboIdList.Contains(comboId)
                        || (invalidComboIdDic != null &&  invalidComboIdDic.ContainsKey( comboId ) ))
                    {
                        continue;
                    }

                    var comboMemberList = Data.ComboMember.GetByKey(comboId);
                    var missingMemberList = new List<ComboMember>();
                    bool isSucceeded = true;
                    // A combo succeeds only when every member is satisfied by at least one
                    // non-null unit in the whole list; one unit may cover several members.
                    foreach (var comboMember in comboMemberList)
                    {
                        bool isContained = false;
                        foreach (var searchUnit in unitList)
                        {
                            if ( searchUnit == null)
                            {
                                continue;;
                            }

                            if ( Data.ComboMember.IsIncludeComboMember(
                              comboMember, searchUnit.resource_unit_id ))
                            {
                                isContained = true;
                                break;
                            }

                        }

                        if ( !isContained )
                        {
                            if ( missingMemberList.Contains( comboMember )  == false )
                            {
                                missingMemberList.Add(comboMember);
                            }
                            
                            isSucceeded = false;
                            continue;
                        }
                    }

                    if ( isSucceeded )
                    {
                        validComboIdList.Add(comboId);
                    } else {
                        // Without the dictionary a failing combo isn't remembered, so it is tested
                        // again for each later unit that belongs to it. For example, units 10 and
                        // 20 with combo 5 = {unit 10, unit 30} put combo 5 in the dictionary with
                        // the unit 30 member listed as missing.
                        if ( invalidComboIdDic != null )
                        {
                            invalidComboIdDic.Add(comboId, missingMemberList);
                        }
                    }
                }
            }

            
        }
    }
}
