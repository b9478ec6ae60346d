using App.Model;
using UnityEngine;
using Xunit;
using Data = App.Data;

namespace Game.Tests.AppLayer
{
	/// <summary>
	/// An ability rises only as far as its most limited detail: its max level is the lowest max
	/// level among the details it uses (detail id 0 is an unused slot).
	/// </summary>
	public class AbilityRuleTests
	{
		private static AbilityDetail Detail(long id, int level)
		{
			return new AbilityDetail { id = id, level = level };
		}

		public AbilityRuleTests()
		{
			EngineLoop.Reset();
			Data.AbilityDetail.InitFromArray(new[] {
				Detail(601, 1), Detail(601, 2), Detail(601, 3), Detail(601, 4), Detail(601, 5),
				Detail(602, 1), Detail(602, 2), Detail(602, 3) });
		}

		[Fact]
		public void MaxLevelIsTheLowestAmongTheUsedDetails()
		{
			var ability = new Ability { id = 60, detail_1 = 601, detail_2 = 0, detail_3 = 602 };

			Assert.Equal(3, ability.GetMaxLeveL());
			Assert.Equal(2, ability.GetAbilityDetail(1).Count);
			Assert.Empty(ability.GetAbilityDetail(4));
		}

		[Fact]
		public void DetailMissingFromTheTableCountsAsLevelOne()
		{
			// AbilityDetailData.GetMaxLevel checks for an id it does not hold: it logs the error and
			// answers 1, which then caps the whole ability.
			var ability = new Ability { id = 61, detail_1 = 601, detail_2 = 699 };

			Assert.Equal(1, ability.GetMaxLeveL());
		}
	}
}
