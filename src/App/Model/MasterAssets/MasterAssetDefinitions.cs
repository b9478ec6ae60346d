/*
 * Declares one Unity ScriptableObject asset type per master-data table, and each asset holds that
 * table's rows as an array. Every asset class is an empty subclass of MasterAssetBase<T>, fixed to
 * its row type. Each also carries a MasterAttribute that pairs it with a server path and the
 * response type declared for that path. The path always has the form /master/loadall/<table>, and
 * the response type is always CommonResponse wrapping an array of the same row type the base is
 * closed over. Keep all three in step when adding a table.
 */
using System;
using App.Model;
using App.Service;
using App.Model.MasterAssets;
using UnityEngine;

namespace App.Model.MasterAssets
{
	/// <summary>
	/// This asset appears before its base class and attribute; C# resolves declarations regardless
	/// of order, so it follows the same pattern as the rest.
	/// </summary>
	[MasterAttribute("/master/loadall/ability_detail", typeof(CommonResponse<AbilityDetail[]>))]
	public class AbilityDetailAsset : MasterAssetBase<AbilityDetail> {}
	
	/// <summary>
	/// Generic holder shared by every asset class here. Unity creates ScriptableObject assets only
	/// from concrete, non-generic classes, which is why each table gets its own empty subclass
	/// instead of using this type directly.
	/// </summary>
	public class MasterAssetBase<T> : ScriptableObject
	{
		/// <summary>
		/// Public so that Unity's serializer stores it with the asset. T must itself be
		/// serializable by Unity for the rows to persist.
		/// </summary>
		public T[] response;
	}
	
	/// <summary>
	/// Allowed only on classes. AllowMultiple is left at its default, so each class carries at most
	/// one path.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MasterAttribute : Attribute
	{
	    /// <summary>
	    /// Server path for the table, e.g. "/master/loadall/ap" for ApAsset.
	    /// </summary>
	    public readonly string Path;
		/// <summary>
		/// Response type declared for the path. Throughout this file it is
		/// CommonResponse&lt;T[]&gt; with the same T as the asset's base class.
		/// </summary>
		public readonly System.Type JsonClass;

		/// <summary>
		/// Both values are fixed at construction and exposed as readonly fields, so the attribute
		/// arguments are the only place to set them.
		/// </summary>
		public MasterAttribute(string path, Type jsonClass)
		{
			Path = path;
			JsonClass = jsonClass;
		}
	}

	/// <summary>
	/// Entries from here on follow the same three-part pattern: attribute path,
	/// CommonResponse&lt;Row[]&gt;, and MasterAssetBase&lt;Row&gt;.
	/// </summary>
	[MasterAttribute("/master/loadall/ap", typeof(CommonResponse<Ap []>))]
	public class ApAsset : MasterAssetBase<Ap> {}

	[MasterAttribute("/master/loadall/area", typeof(CommonResponse<Area []>))]
	public class AreaAsset : MasterAssetBase<Area> {}

	[MasterAttribute("/master/loadall/bgm", typeof(CommonResponse<Bgm []>))]
	public class BgmAsset : MasterAssetBase<Bgm> {}

	[MasterAttribute("/master/loadall/book_unit", typeof(CommonResponse<BookUnit []>))]
	public class BookUnitAsset : MasterAssetBase<BookUnit> {}

	[MasterAttribute("/master/loadall/boost", typeof(CommonResponse<Boost []>))]
	public class BoostAsset : MasterAssetBase<Boost> {}

	[MasterAttribute("/master/loadall/combo", typeof(CommonResponse<Combo []>))]
	public class ComboAsset : MasterAssetBase<Combo> {}

	[MasterAttribute("/master/loadall/combo_member", typeof(CommonResponse<ComboMember []>))]
	public class ComboMemberAsset : MasterAssetBase<ComboMember> {}

	[MasterAttribute("/master/loadall/constant", typeof(CommonResponse<Constant []>))]
	public class ConstantAsset : MasterAssetBase<Constant> {}

	[MasterAttribute("/master/loadall/emblem", typeof(CommonResponse<Emblem []>))]
	public class EmblemAsset : MasterAssetBase<Emblem> {}

	[MasterAttribute("/master/loadall/emblem_level", typeof(CommonResponse<EmblemLevel []>))]
	public class EmblemLevelAsset : MasterAssetBase<EmblemLevel> {}

	[MasterAttribute("/master/loadall/emblem_recipe", typeof(CommonResponse<EmblemRecipe []>))]
	public class EmblemRecipeAsset : MasterAssetBase<EmblemRecipe> {}

	[MasterAttribute("/master/loadall/evolution_recipe", typeof(CommonResponse<EvolutionRecipe []>))]
	public class EvolutionRecipeAsset : MasterAssetBase<EvolutionRecipe> {}

	[MasterAttribute("/master/loadall/feature", typeof(CommonResponse<Feature []>))]
	public class FeatureAsset : MasterAssetBase<Feature> {}

	[MasterAttribute("/master/loadall/growth", typeof(CommonResponse<Growth []>))]
	public class GrowthAsset : MasterAssetBase<Growth> {}

	[MasterAttribute("/master/loadall/guerrilla", typeof(CommonResponse<Guerrilla []>))]
	public class GuerrillaAsset : MasterAssetBase<Guerrilla> {}

	[MasterAttribute("/master/loadall/guild_condition", typeof(CommonResponse<GuildCondition []>))]
	public class GuildConditionAsset : MasterAssetBase<GuildCondition> {}

	[MasterAttribute("/master/loadall/housing_item", typeof(CommonResponse<HousingItem []>))]
	public class HousingItemAsset : MasterAssetBase<HousingItem> {}

	[MasterAttribute("/master/loadall/icon", typeof(CommonResponse<Icon []>))]
	public class IconAsset : MasterAssetBase<Icon> {}

	[MasterAttribute("/master/loadall/item", typeof(CommonResponse<Item []>))]
	public class ItemAsset : MasterAssetBase<Item> {}

	[MasterAttribute("/master/loadall/item_recipe", typeof(CommonResponse<ItemRecipe []>))]
	public class ItemRecipeAsset : MasterAssetBase<ItemRecipe> {}

	[MasterAttribute("/master/loadall/level", typeof(CommonResponse<Level []>))]
	public class LevelAsset : MasterAssetBase<Level> {}

	[MasterAttribute("/master/loadall/quest", typeof(CommonResponse<Quest []>))]
	public class QuestAsset : MasterAssetBase<Quest> {}

	[MasterAttribute("/master/loadall/skill_levelup", typeof(CommonResponse<SkillLevelUp []>))]
	public class SkillLevelUpAsset : MasterAssetBase<SkillLevelUp> {}

	[MasterAttribute("/master/loadall/stage", typeof(CommonResponse<Stage []>))]
	public class StageAsset : MasterAssetBase<Stage> {}

	[MasterAttribute("/master/loadall/summon", typeof(CommonResponse<Summon []>))]
	public class SummonAsset : MasterAssetBase<Summon> {}

	[MasterAttribute("/master/loadall/tutorial", typeof(CommonResponse<Tutorial []>))]
	public class TutorialAsset : MasterAssetBase<Tutorial> {}

	[MasterAttribute("/master/loadall/unit_attribute", typeof(CommonResponse<UnitAttribute []>))]
	public class UnitAttributeAsset : MasterAssetBase<UnitAttribute> {}

	[MasterAttribute("/master/loadall/unit_effect", typeof(CommonResponse<UnitEffect []>))]
	public class UnitEffectAsset : MasterAssetBase<UnitEffect> {}
}
