/*
 * Builds display data for a combo: the special skill's name and description at level 1, and for
 * each combo member an owned flag and a name, kept in two arrays of memberCount entries indexed
 * alike.
 */
using App.Model;
using UI.Module.Common;

using System.Collections.Generic;

namespace UI.Module.Rider.Common
{
    public class ComboDetailData
    {
        public string skillName { get; private set; }
        public string skillDescription { get; private set; }
        public int memberCount { get; private set; }
        public string[] memberName { get; private set; }
        public bool[] hasMember { get; private set; }
        public CardComboUIController.CardComboInfomation comboinfo { get; private set; }

        const int ComboSpecialSkillLevel = 1;

        public ComboDetailData( Combo combo, List<ComboMember> memberList, CardComboUIController.CardComboInfomation comboInfo )
        {
            SpecialSkill specialSkill = App.Data.SpecialSkill.GetByIDAndLevel(
                combo.special_skill_id, ComboSpecialSkillLevel );

            skillName = specialSkill.name;
            skillDescription = specialSkill.description;
            memberCount = memberList.Count;
            memberName = new string[memberList.Count];
            hasMember = new bool[memberList.Count];

            for( var i = 0; i < memberList.Count; ++i )
            {
                var units = App.Data.ComboMember.GetUnitsByComboMember( memberList[ i ] );

                // A member counts as owned if any of its candidate units has an id equal to the
                // resource_unit_id of some unit in the user's list.
                hasMember[ i ] = units.Exists(unit => {
                    return UserData.Unit.List.Exists( userUnit => userUnit.resource_unit_id == unit.id );
                });
                // The name comes from the first candidate, so every member has to resolve to at
                // least one unit.
                memberName[ i ] = App.Data.Unit.GetByKey( units[0].resource_unit_id ).GetFormattedName( " " );
            }

            this.comboinfo = comboInfo;
        }
    }
}
