/*
 * Serializable sprite packing actions: add is 0, remove is 1.
 */
using System;

namespace SimpleSpritePacker
{
	[Serializable]
	public enum SPActionType
	{
		Sprite_Add		= 0,
		Sprite_Remove	= 1,
	}
}
