/*
 * Empty module type that lets ControlRoomPackage activate and deactivate the power-up panel.
 */
using UI;
using UnityEngine;

namespace UI.Module.ControllRoom
{
	public class PowerUpMenuModule : ModuleBase
	{
	}
}
