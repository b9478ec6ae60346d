/*
 * Identifies abilities that come from a special action placed at one position in a character's
 * strategies, for use by the battle ability list. The owner tag and tag id are read from the
 * character on each call. The owner type is always SpecialAction, and the type id is the special
 * action's id. The unique key combines the strategy and tactic sequence numbers, so the same
 * special action used at two positions gives two distinct keys. On defeat, OnCharacterDefeat asks
 * the shared BattleAbilityList to remove the given ability, but only when its Owner is this same
 * owner object.
 */
using App.Model;

namespace BattleScene.Logic
{
    /// <summary>
    /// 特殊行動の方針能力オーナークラス(能力リストの削除条件として「オーナー」を管理する)
    /// </summary>
    public class SpecialActionAbilityOwner : BattleAbility.IOwner
    {
        //親キャラクター
        private readonly Character character;
        //特殊行動の方針
        private readonly SpecialAction specialAction;
        //作戦順序
        private readonly int strategySequence;
        //方針順序
        private readonly int tacticSequence;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="character">親キャラクター</param>
        /// <param name="specialAction">特殊行動アビリティ</param>
        /// <param name="strategySequence">作戦順序</param>
        /// <param name="tacticSequence">方針順序</param>
        public SpecialActionAbilityOwner(Character character, SpecialAction specialAction,
            int strategySequence, int tacticSequence)
        {
            // All four values are fixed here and only read by the getters.
            this.character = character;
            this.specialAction = specialAction;
            // The two sequence numbers are used only to build the unique key.
            this.strategySequence = strategySequence;
            this.tacticSequence = tacticSequence;
        }

        /// <summary>
        /// オーナー種別を取得
        /// </summary>
        /// <returns>オーナー種別</returns>
        public BattleAbility.OwnerTag GetOwnerTag()
        {
            return character.GetAbilityOwnerTag();
        }

        /// <summary>
        /// オーナー種別ID取得
        /// </summary>
        /// <returns>オーナーID</returns>
        public virtual long GetOwnerTagId()
        {
            // Virtual, so a subclass can replace the tag id while the other getters keep this
            // behaviour.
            return character.GetAbilityOwnerTagId();
        }

        /// <summary>
        /// オーナー所属を取得
        /// </summary>
        /// <returns>オーナー所属</returns>
        public BattleAbility.OwnerType GetOwnerType()
        {
            return BattleAbility.OwnerType.SpecialAction;
        }

        /// <summary>
        /// オーナー所属ID取得
        /// </summary>
        /// <returns>オーナー所属ID</returns>
        public long GetOwnerTypeId()
        {
            // The same special action at different positions gives the same id here; the unique
            // key tells them apart.
            return specialAction.id;
        }

        /// <summary>
        /// オーナー所属固有キーを取得
        /// </summary>
        /// <returns>オーナー所属固有キー</returns>
        public string GetOwnerTypeUniqueKey()
        {
            // Joins the two numbers with an underscore, for example strategySequence 2 and
            // tacticSequence 5 give "2_5"; the separator keeps 1 and 23 ("1_23") apart from 12 and
            // 3 ("12_3").
            return strategySequence.ToString() + "_" + tacticSequence.ToString();
        }

        /// <summary>
        /// キャラクター死亡時
        /// </summary>
        /// <param name="ability">能力</param>
        /// <param name="character">キャラクター</param>
        public void OnCharacterDefeat(BattleAbility ability, Character character)
        {
            (BattleAbilityList.Instance as BattleAbilityList).RemoveAbility(
                obj => obj.Owner == this && obj == ability);
        }
    }
}
