/*
 * Identifies abilities that come from one special skill of a character, for use by the battle
 * ability list. The owner tag and tag id are read from the character on each call. The owner type
 * is always SpecialSkill, and the type id is the special skill's id. On defeat, OnCharacterDefeat
 * asks the shared BattleAbilityList to remove the given ability, but only when its Owner is this
 * same owner object.
 */
using App.Model;

namespace BattleScene.Logic
{
    /// <summary>
    /// 準必殺パッシブ能力オーナークラス(能力リストの削除条件として「オーナー」を管理する)
    /// </summary>
    public class SpecialSkillAbilityOwner : BattleAbility.IOwner
    {
        //親キャラクター
        private readonly Character character;
        //準必殺の方針
        private readonly SpecialSkill specialSkill;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="character">親キャラクター</param>
        /// <param name="specialSkill">準必殺アビリティ</param>
        public SpecialSkillAbilityOwner(Character character, SpecialSkill specialSkill)
        {
            // The character is kept rather than its tag values, so the tag getters follow the
            // character's current answers.
            this.character = character;
            this.specialSkill = specialSkill;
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
            return BattleAbility.OwnerType.SpecialSkill;
        }

        /// <summary>
        /// オーナー所属ID取得
        /// </summary>
        /// <returns>オーナー所属ID</returns>
        public long GetOwnerTypeId()
        {
            // Owners for different special skills of the same character differ by this id.
            return specialSkill.id;
        }

        /// <summary>
        /// オーナー所属固有キーを取得
        /// </summary>
        /// <returns>オーナー所属固有キー</returns>
        public string GetOwnerTypeUniqueKey()
        {
            // Always empty; nothing beyond tag, type and type id distinguishes owners of this
            // kind.
            return string.Empty;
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
