namespace BattleScene.Logic
{
    /// <summary>
    /// 紋章能力オーナークラス(能力リストの削除条件として「オーナー」を管理する)
    /// </summary>
    public class EmblemAbilityOwner : BattleAbility.IOwner
    {
        //親キャラクター
        private readonly Character character;
        //紋章スロット番地
        private readonly int slotNum;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="character">親キャラクター</param>
        /// <param name="slotNum">スロット番地</param>
        public EmblemAbilityOwner(Character character, int slotNum)
        {
            // The character supplies the owner tag and the tag ID. The slot number supplies the
            // type ID.
            this.character = character;
            this.slotNum = slotNum;
        }

        /// <summary>
        /// オーナー種別を取得
        /// </summary>
        /// <returns>オーナー種別</returns>
        public BattleAbility.OwnerTag GetOwnerTag()
        {
            // The tag comes from the character, so abilities from all owner classes on one
            // character share the same tag.
            return character.GetAbilityOwnerTag();
        }

        /// <summary>
        /// オーナー種別ID取得
        /// </summary>
        /// <returns>オーナーID</returns>
        public long GetOwnerTagId()
        {
            return character.GetAbilityOwnerTagId();
        }

        /// <summary>
        /// オーナー所属を取得
        /// </summary>
        /// <returns>オーナー所属</returns>
        public BattleAbility.OwnerType GetOwnerType()
        {
            // This separates emblem abilities from the other owner types of the same character.
            return BattleAbility.OwnerType.Emblem;
        }

        /// <summary>
        /// オーナー所属ID取得
        /// </summary>
        /// <returns>オーナー所属ID</returns>
        public long GetOwnerTypeId()
        {
            // The slot number is the type ID, so two emblems on one character are told apart by
            // slot.
            return slotNum;
        }

        /// <summary>
        /// オーナー所属固有キーを取得
        /// </summary>
        /// <returns>オーナー所属固有キー</returns>
        public string GetOwnerTypeUniqueKey()
        {
            // The empty key means the slot number alone identifies the owner.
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
