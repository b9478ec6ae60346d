/*
 * Holds one lazily made instance per master table behind a static read-only property. Each getter
 * returns its backing field if it is set; otherwise it creates the table, stores it and returns
 * it, all in one ?? expression. Nothing here clears a field, so every later read returns the
 * object made on the first read. Because new never yields null, no getter returns null, and code
 * that reads a table before MasterService has filled it still gets a table object rather than a
 * null reference.
 */
namespace App
{
    /// <summary>
    /// The master tables, one shared instance each. MasterService fills them with InitFromArray and
    /// the models and screens read them back through these properties. Each table is made on first
    /// use, so the fixed tables that read LocaleTextManager are built only when they are read.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Null until the first read of Ability; the field is private, so the property is the only
        /// way to the table.
        /// </summary>
        private static AbilityData ability;
        /// <summary>
        /// The assignment inside ?? yields the new table, so the first reader gets the same object
        /// that the field now keeps.
        /// </summary>
        public static AbilityData Ability { get { return ability ?? (ability = new AbilityData()); } }

        private static AbilityDetailData abilityDetail;
        /// <summary>
        /// Only the first read pays for the constructor; later reads just test the field.
        /// </summary>
        public static AbilityDetailData AbilityDetail { get { return abilityDetail ?? (abilityDetail = new AbilityDetailData()); } }

        /// <summary>
        /// ApReceivable does not use this table; it sets its idata to null.
        /// </summary>
        private static ApData ap;
        public static ApData Ap { get { return ap ?? (ap = new ApData()); } }

        private static AreaData area;
        public static AreaData Area { get { return area ?? (area = new AreaData()); } }

        private static BannerData banner;
        public static BannerData Banner { get { return banner ?? (banner = new BannerData()); } }

        private static BattleStateRateData battleStateRate;
        public static BattleStateRateData BattleStateRate { get { return battleStateRate ?? (battleStateRate = new BattleStateRateData()); } }

        private static BattleStyleExData battleStyleEx;
        public static BattleStyleExData BattleStyleEx { get { return battleStyleEx ?? (battleStyleEx = new BattleStyleExData()); } }

        private static BgmData bgm;
        /// <summary>
        /// BgmReceivable sets its idata to this property in its constructor, so making one creates
        /// the table if nothing has read it before.
        /// </summary>
        public static BgmData Bgm { get { return bgm ?? (bgm = new BgmData()); } }

        private static BookUnitData bookUnit;
        public static BookUnitData BookUnit { get { return bookUnit ?? (bookUnit = new BookUnitData()); } }

        private static BoostData boost;
        public static BoostData Boost { get { return boost ?? (boost = new BoostData()); } }

        private static ComboData combo;
        public static ComboData Combo { get { return combo ?? (combo = new ComboData()); } }

        private static ComboMemberData comboMember;
        public static ComboMemberData ComboMember { get { return comboMember ?? (comboMember = new ComboMemberData()); } }

        private static ConstantData constant;
        public static ConstantData Constant { get { return constant ?? (constant = new ConstantData()); } }

        private static DliverData dliver;
        public static DliverData Dliver { get { return dliver ?? (dliver = new DliverData()); } }

        private static DliverGrowthData dliverGrowth;
        public static DliverGrowthData DliverGrowth { get { return dliverGrowth ?? (dliverGrowth = new DliverGrowthData()); } }

        private static DliverGrowthDetailData dliverGrowthDetail;
        public static DliverGrowthDetailData DliverGrowthDetail { get { return dliverGrowthDetail ?? (dliverGrowthDetail = new DliverGrowthDetailData()); } }

        private static DliverRecipeData dliverRecipe;
        public static DliverRecipeData DliverRecipe { get { return dliverRecipe ?? (dliverRecipe = new DliverRecipeData()); } }

        private static EmblemData emblem;
        /// <summary>
        /// EmblemReceivable's constructor reads this property the same way, so the receivables and
        /// whatever fills the table share one EmblemData.
        /// </summary>
        public static EmblemData Emblem { get { return emblem ?? (emblem = new EmblemData()); } }

        private static EmblemLevelData emblemLevel;
        public static EmblemLevelData EmblemLevel { get { return emblemLevel ?? (emblemLevel = new EmblemLevelData()); } }

        private static EmblemRecipeData emblemRecipe;
        public static EmblemRecipeData EmblemRecipe { get { return emblemRecipe ?? (emblemRecipe = new EmblemRecipeData()); } }

        private static EvolutionRecipeData evolutionRecipe;
        public static EvolutionRecipeData EvolutionRecipe { get { return evolutionRecipe ?? (evolutionRecipe = new EvolutionRecipeData()); } }

        private static ExtraActionData extraAction;
        public static ExtraActionData ExtraAction { get { return extraAction ?? (extraAction = new ExtraActionData()); } }

        private static FeatureData feature;
        public static FeatureData Feature { get { return feature ?? (feature = new FeatureData()); } }

        private static GrowthData growth;
        public static GrowthData Growth { get { return growth ?? (growth = new GrowthData()); } }

        private static GuerrillaData guerrilla;
        public static GuerrillaData Guerrilla { get { return guerrilla ?? (guerrilla = new GuerrillaData()); } }

        private static GuildConditionData guildCondition;
        public static GuildConditionData GuildCondition { get { return guildCondition ?? (guildCondition = new GuildConditionData()); } }

        private static HousingItemData housingItem;
        public static HousingItemData HousingItem { get { return housingItem ?? (housingItem = new HousingItemData()); } }

        private static IconData icon;
        public static IconData Icon { get { return icon ?? (icon = new IconData()); } }

        private static ItemData item;
        public static ItemData Item { get { return item ?? (item = new ItemData()); } }

        private static ItemRecipeData itemRecipe;
        public static ItemRecipeData ItemRecipe { get { return itemRecipe ?? (itemRecipe = new ItemRecipeData()); } }

        private static LevelData level;
        public static LevelData Level { get { return level ?? (level = new LevelData()); } }

        private static QuestData quest;
        public static QuestData Quest { get { return quest ?? (quest = new QuestData()); } }

        private static SeriesData series;
        public static SeriesData Series { get { return series ?? (series = new SeriesData()); } }

        private static SkillLevelUpData skillLevelUp;
        public static SkillLevelUpData SkillLevelUp { get { return skillLevelUp ?? (skillLevelUp = new SkillLevelUpData()); } }

        private static SpecialSkillData specialSkill;
        public static SpecialSkillData SpecialSkill { get { return specialSkill ?? (specialSkill = new SpecialSkillData()); } }

        private static SpecialSkillEvolutionData specialSkillEvolution;
        public static SpecialSkillEvolutionData SpecialSkillEvolution { get { return specialSkillEvolution ?? (specialSkillEvolution = new SpecialSkillEvolutionData()); } }

        /// <summary>
        /// Static fields keep their tables for the life of the app domain, so a scene change does
        /// not drop them.
        /// </summary>
        private static StageData stage;
        public static StageData Stage { get { return stage ?? (stage = new StageData()); } }

        private static SummonData summon;
        public static SummonData Summon { get { return summon ?? (summon = new SummonData()); } }

        private static TutorialData tutorial;
        public static TutorialData Tutorial { get { return tutorial ?? (tutorial = new TutorialData()); } }

        private static UnitData unit;
        public static UnitData Unit { get { return unit ?? (unit = new UnitData()); } }

        private static UnitAttributeData unitAttribute;
        public static UnitAttributeData UnitAttribute { get { return unitAttribute ?? (unitAttribute = new UnitAttributeData()); } }

        private static UnitEffectData unitEffect;
        /// <summary>
        /// A new table needs both a backing field and a getter in this same pattern; a getter that
        /// only returned new would give a different, unfilled object on each read.
        /// </summary>
        public static UnitEffectData UnitEffect { get { return unitEffect ?? (unitEffect = new UnitEffectData()); } }
    }
}
