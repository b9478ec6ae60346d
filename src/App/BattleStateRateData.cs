/*
 * Stores battle state rate records keyed by id, one record per id.
 */
using App.Model;
using UnityEngine;

namespace App {
	public class BattleStateRateData : BaseData<int, BattleStateRate, BattleStateRate> {

		protected override void AddModel( BattleStateRate model ) {
            this.dictionary.Add( model.id, model );
        }
 
	}
}
