/*
 * Holds asset path constants and builds per-unit or per-rank paths by appending numbers to them.
 * The rank, style and attribute helpers turn a 1-based value into a 0-based suffix clamped at
 * zero, so the inputs 0 and 1 both give suffix 0. Only the frame helper treats a rank of zero or
 * less as empty.
 */
using UnityEngine;

public class ResourcesPath
{
	public static readonly string ItemIconPath = "Image/Global/IconSet/icon_";
	public static readonly string ItemIconFileName = "Image/Global/IconSet/icon_";
	public static readonly string ItemIconAtlasPath = "AB/Public/Basic/Images/Global/Item";
	public static readonly string UserIconAtlasPath = "AB/Public/Basic/Images/Global/UserIcon";
	public static readonly string ShopIconAtlasPath = "AB/Public/Basic/Images/Global/ShopIcon";

	public static readonly string RiderDeckPAth = "AB/Private/Character/";
	public static readonly string RiderDeckFileName = "deck_";

	public static string GetDeckPath (long unitID)
	{
		// For unit 123 this gives "AB/Private/Character/123/deck_123".
		return RiderDeckPAth + unitID + "/" + RiderDeckFileName + unitID;
	}

	public static readonly string RiderIconPath = "AB/Private/Character/";
	public static readonly string RiderIconFileName = "icon_";

	public static string GetIconPath (long unitID)
	{
		// For unit 123 this gives "AB/Private/Character/123/icon_123".
		return RiderIconPath + unitID + "/" + RiderIconFileName + unitID;
	}

	public static readonly string AttributePath = "AB/Public/Basic/Images/Global/CharaSlot/Chaproperty";
	public static readonly string BattleStylePath = "AB/Public/Basic/Images/Global/CharaSlot/ChaType";
	public static readonly string SlotBattleStylePath = "AB/Public/Basic/Images/Global/CharaSlot/ChaSlotType";
	public static readonly string SlotBGPath = "AB/Public/Basic/Images/Global/CharaSlot/ChaSlotBG";
	public static readonly string SlotFramePath = "AB/Public/Basic/Images/Global/CharaSlot/ChaSlot";
	public static readonly string SlotEmptyFramePath = "Image/Global/CharaSlot/Empty";
	public static readonly string EmblemIconPath = "Image/Global/Emblem/Icon/Emb_";
	public static readonly string QuestSelectStageImagePath = "AB/Public/Basic/Images/QuestSelect/StageImage/StageImage";

	public static string GetRiderBGImagePath (int rank)
	{
		int index = rank - 1;
		index = Mathf.Max (0, index);
		// Rank 3 gives ChaSlotBG2, and any rank of 1 or below gives ChaSlotBG0.
		return SlotBGPath + index;
	}

	public static string GetRiderFrameImagePath (int rank)
	{
		// A non-positive rank selects the separate empty frame image instead of index 0, so every
		// rank that gets past this check yields an index of at least 0.
		if (rank <= 0) {
			return SlotEmptyFramePath;
		}
		int index = rank - 1;
		index = Mathf.Max (0, index);
		return SlotFramePath + index;
	}

	public static string GetBattleStyleImagePath (int battleStyle)
	{
		int index = battleStyle - 1;
		index = Mathf.Max (0, index);
		// Style 2 gives ChaSlotType1, and any style of 1 or below gives ChaSlotType0.
		return SlotBattleStylePath + index;
	}

	public static string GetAttributeImagePath (int attribute)
	{
		int index = attribute - 1;
		index = Mathf.Max (0, index);
		return AttributePath + index;
	}
}
