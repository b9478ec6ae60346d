/*
 * Plain data holding four counts, one each for gold, silver, copper and no bonus; nothing here
 * checks or limits their values.
 */
using UnityEngine;
using App;
using App.Model;

namespace UI.Module.Battle
{
	public class Retire
	{
		public int numBonusGold;
		public int numBonusSilver;
		public int numBonusCopper;
		public int numBonusNone;

		public Retire(
			int numBonusGold, 
			int numBonusSilver, 
			int numBonusCopper, 
			int numBonusNone)
		{
			this.numBonusGold = numBonusGold;
			this.numBonusSilver = numBonusSilver;
			this.numBonusCopper = numBonusCopper;
			this.numBonusNone = numBonusNone;
		}
	}
}
