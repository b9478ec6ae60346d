/*
 * A selectable choice whose value is a UnitSort key.
 */
using App.Model.UnitUpdate;
using UI.Parts.Common;
using UnityEngine;

namespace UI.Parts.Unit.Common
{
	public class UnitSortSelect : Choice<UnitSort.Keys>
	{
	}
}
