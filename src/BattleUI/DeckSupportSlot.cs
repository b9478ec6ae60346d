/*
 * Plain data pairing a support slot's rider type with a rider id; DeckSupportSlotImage reads the
 * type to pick its background.
 */
using App.Model;
using UnityEngine;
using UnityEngine.Events;

namespace BattleUI
{
	public class DeckSupportSlot
	{
		public DeckSupportSlotImage.SupportRiderType supportType;
		public int riderId;

		public DeckSupportSlot(DeckSupportSlotImage.SupportRiderType supportType, int riderId)
		{
			this.supportType = supportType;
			this.riderId = riderId;
		}
	}
}
