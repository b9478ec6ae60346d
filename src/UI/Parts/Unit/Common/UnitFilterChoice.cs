/*
 * A selectable choice whose value is a UnitFilter key.
 */
using App.Model.UnitUpdate;
using UI.Parts.Common;
using UnityEngine;

namespace UI.Parts.Unit.Common
{
	public class UnitFilterChoice : Choice <UnitFilter.Keys>
	{
		
	}
}
