/*
 * Declares a battle object subclass that adds no members of its own.
 */
using UnityEngine;
using BattleScene.UI;

namespace BattleScene.Logic
{
	public class Carrier : BattleObject
	{
	}
}
