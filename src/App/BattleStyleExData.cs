/*
 * Builds a fixed table of twelve extra-action entries in its constructor, each pairing an effect
 * name with a sound name, and stores them keyed by id. The constructor fills the dictionary
 * through this class's own AddModel override.
 */
using App.Model;

namespace App
{
    public class BattleStyleExData : BaseData<long, BattleStyleEx, BattleStyleEx>
    {
        /// <summary>
        /// Ids run 1 to 6 and 11 to 16; because AddModel uses Dictionary.Add, adding an id that is
        /// already present throws, so each new entry needs an unused id.
        /// </summary>
        public BattleStyleExData()
        {
            AddModel(new BattleStyleEx() {
                id = 1,
                extra_action_effect = "ExtraAction_A",
                extra_action_se = "SE0097"
            });
            AddModel(new BattleStyleEx()
            {
                id = 2,
                extra_action_effect = "ExtraAction_B",
                extra_action_se = "SE0098"
            });
            AddModel(new BattleStyleEx()
            {
                id = 3,
                extra_action_effect = "ExtraAction_C",
                extra_action_se = "SE0099"
            });
            AddModel(new BattleStyleEx()
            {
                id = 4,
                extra_action_effect = "ExtraAction_D",
                extra_action_se = "SE0100"
            });
            AddModel(new BattleStyleEx()
            {
                id = 5,
                extra_action_effect = "ExtraAction_E",
                extra_action_se = "SE0101"
            });
            AddModel(new BattleStyleEx()
            {
                id = 6,
                extra_action_effect = "ExtraAction_F",
                extra_action_se = "SE0102"
            });
            // Ids 11 to 16 repeat the effect and sound names of ids 1 to 6 in the same order, so
            // id 11 uses the same pair as id 1.
            AddModel(new BattleStyleEx()
            {
                id = 11,
                extra_action_effect = "ExtraAction_A",
                extra_action_se = "SE0097"
            });
            AddModel(new BattleStyleEx()
            {
                id = 12,
                extra_action_effect = "ExtraAction_B",
                extra_action_se = "SE0098"
            });
            AddModel(new BattleStyleEx()
            {
                id = 13,
                extra_action_effect = "ExtraAction_C",
                extra_action_se = "SE0099"
            });
            AddModel(new BattleStyleEx()
            {
                id = 14,
                extra_action_effect = "ExtraAction_D",
                extra_action_se = "SE0100"
            });
            AddModel(new BattleStyleEx()
            {
                id = 15,
                extra_action_effect = "ExtraAction_E",
                extra_action_se = "SE0101"
            });
            AddModel(new BattleStyleEx()
            {
                id = 16,
                extra_action_effect = "ExtraAction_F",
                extra_action_se = "SE0102"
            });
        }

        protected override void AddModel(BattleStyleEx model)
        {
            this.dictionary.Add(model.id, model);
        }
    }
}
