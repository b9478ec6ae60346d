/*
 * Choice option whose value is an emblem list sort order.
 */
using UnityEngine;
using App.Model.UnitUpdate;

namespace UI.Parts.Unit.Common {
	public class UnitEmblemSortSelect : Parts.Common.Choice<EmblemEquip.Sort> {
	}
}
