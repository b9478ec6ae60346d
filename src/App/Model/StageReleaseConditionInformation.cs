/*
 * Condition that unlocks a stage, built from a receivable and a numeric condition kind. For Have,
 * IsReleased checks the player's owned units or items; for UnitInDeck, it checks the given deck.
 * Units are matched by resource_unit_id, so any unit sharing that resource satisfies the
 * condition. None and unrecognized kinds never release.
 */
using App.Util;
using System.Linq;

namespace App.Model
{
    /// <summary>
    /// ステージ開放の条件:
    /// ユニットを所持しているか、キャラがデッキに含まれてるかで判定する。
    /// </summary>
    public class StageReleaseConditionInformation : ModelBase
    {
        public enum ConditionType
        {
            None = 0,
            Have = 1,
            UnitInDeck = 2,
        }

        public IReceivable receivable { get; private set; }
        public ConditionType conditionType { get; private set; }

        /// <summary>
        /// constractor
        /// </summary>
        /// <param name="setReceivable">本マスターの「アーティスト」の場合は「UnitReceivable」。</param>
        /// <param name="haveType">本マスターの「持て」の場合は「Have」。</param>
        public StageReleaseConditionInformation(IReceivable setReceivable, int haveType)
        {
            this.receivable = setReceivable;
            // The int is cast without a range check. Values other than 1 and 2 fall through
            // IsReleased and return false.
            this.conditionType = (ConditionType)haveType;
        }

        public bool IsReleased(Deck deck)
        {
            bool isOpen = false;
            if (conditionType == StageReleaseConditionInformation.ConditionType.Have)
            {
                //ユニットの場合は同じリソースのユニットを所持しているか
                var unitRec = this.receivable as UnitReceivable;
                if(unitRec != null)
                {
                    // Matches on resource_unit_id rather than unit id, so a different owned unit
                    // sharing the same resource also counts.
                    var targetResourceUnitId = unitRec.GetMaster().resource_unit_id;
                    isOpen = UserData.Unit.List.Any(rider => rider != null && rider.resource_unit_id == targetResourceUnitId);
                }
                else
                {
                    // Non-unit receivables such as items release once the user owns at least one.
                    isOpen = this.receivable.GetUserCount() > 0;
                }
            }
            //デッキ参照の場合。
            else if (conditionType == StageReleaseConditionInformation.ConditionType.UnitInDeck)
            {
                // Hard cast: UnitInDeck requires a UnitReceivable and a non-null deck, otherwise
                // this throws.
                var targetResourceUnitId = ((UnitReceivable)this.receivable).GetMaster().resource_unit_id ;
                isOpen = deck.Riders.Any(rider => rider != null && rider.resource_unit_id == targetResourceUnitId);
            }

            return isOpen;
        }
    }
}
