/*
 * Identifies abilities that come from one extra action of a character, for use by the battle
 * ability list. The owner tag and tag id are taken from the character on every call. The owner
 * type is always ExtraAction, and the type id is the extra action ability's id. On defeat,
 * OnCharacterDefeat asks the shared BattleAbilityList to remove the given ability, but only when
 * its Owner is this same owner object.
 */
using App.Model;

namespace BattleScene.Logic
{
    /// <summary>
    /// 追加攻撃能力オーナークラス(能力リストの削除条件として「オーナー」を管理する)
    /// </summary>
    public class ExtraActionAbilityOwner : BattleAbility.IOwner
    {
        //親キャラクター
        private readonly Character character;
        //追加攻撃の方針
        private readonly Ability extraAction;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="character">親キャラクター</param>
        /// <param name="extraAction">追加攻撃アビリティ</param>
        public ExtraActionAbilityOwner(Character character, Ability extraAction)
        {
            // The character is kept rather than its tag, so the tag getters report whatever the
            // character returns at the time of the call.
            this.character = character;
            this.extraAction = extraAction;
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
            // Virtual, so a subclass can supply a different tag id while the other getters stay as
            // they are.
            return character.GetAbilityOwnerTagId();
        }

        /// <summary>
        /// オーナー所属を取得
        /// </summary>
        /// <returns>オーナー所属</returns>
        public BattleAbility.OwnerType GetOwnerType()
        {
            return BattleAbility.OwnerType.ExtraAction;
        }

        /// <summary>
        /// オーナー所属ID取得
        /// </summary>
        /// <returns>オーナー所属ID</returns>
        public long GetOwnerTypeId()
        {
            // Owners for different extra actions of the same character differ by this id.
            return extraAction.id;
        }

        /// <summary>
        /// オーナー所属固有キーを取得
        /// </summary>
        /// <returns>オーナー所属固有キー</returns>
        public string GetOwnerTypeUniqueKey()
        {
            // Always empty; owners of this kind are told apart by tag, type and type id alone.
            return string.Empty;
        }

        /// <summary>
        /// キャラクター死亡時
        /// </summary>
        /// <param name="ability">能力</param>
        public void OnCharacterDefeat(BattleAbility ability, Character character)
        {
            (BattleAbilityList.Instance as BattleAbilityList).RemoveAbility(
                obj => obj.Owner == this && obj == ability);
        }
    }
}
