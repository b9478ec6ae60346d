/*
 * Collects unit attributes into lists keyed by id, so several attribute rows can share one id;
 * they are kept in the order added.
 */
using System.Collections.Generic;
using App.Model;

namespace App
{
    public class UnitAttributeData : BaseData<int, List<UnitAttribute>, UnitAttribute>
    {
        protected override void AddModel(UnitAttribute model)
        {
            List<UnitAttribute> list;
            if ( !dictionary.TryGetValue( model.id, out list ) ) {
                list = new List<UnitAttribute>();
                dictionary.Add( model.id, list );
            }
            list.Add( model );
        }
    }
}
