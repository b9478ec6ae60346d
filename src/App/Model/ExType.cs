/*
 * Wraps one battle-style extension: its master record and the list of extra actions matched by
 * unit count. Instances come only from Create, which looks both up in Data by the same ID. The
 * parameterless constructor is private, so no instance can exist without them.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model
{
    /// <summary>
    /// バトルスタイル拡張
    /// </summary>
    public class ExType
    {
	    // 装備ユニット数・装備要素数で必ず1択となるため、ExtraActionのリストを直接持たせる設計とする
	    private readonly List<ExtraAction> extraActionList;

        /// <summary>
        /// 生成制限
        /// </summary>
        private ExType() {
        }

        /// <summary>
        /// タイプ拡張クラスを作成する
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="battleStyleEx">タイプ拡張</param>
        protected ExType(int id, BattleStyleEx battleStyleEx, List<ExtraAction> extraActionList) {
            Id = id;
            BattleStyleEx = battleStyleEx;
            this.extraActionList = extraActionList;
        }

        /// <summary>
        /// Both the BattleStyleEx record and the ExtraAction list are fetched with the same ID,
        /// which also becomes Id.
        /// </summary>
        public static ExType Create(int battleStyleExId)
        {
            var battleStyleEx = Data.BattleStyleEx.GetByKey(battleStyleExId);
            var extraActionList = Data.ExtraAction.GetByKey(battleStyleExId);

            return new ExType(battleStyleExId, battleStyleEx, extraActionList);
	    }

        /// <summary>
        /// ID取得
        /// </summary>
        /// <returns>ID</returns>
        public int Id { get; private set; }

        /// <summary>
        /// タイプ拡張を取得する
        /// </summary>
        /// <returns>タイプ拡張</returns>
        public BattleStyleEx BattleStyleEx { get; private set; }
        
        /// <summary>
        /// 拡張スキル取得
        /// </summary>
        /// <param name="unitCount">ユニット数</param>
        /// <returns>拡張スキル</returns>
        public ExtraAction GetExtraAction(int unitCount = 1)
        {
            // Returns the first action whose unit_num equals unitCount. It returns null when none
            // matches, e.g. a count of 4 when only 1 to 3 are defined.
            return extraActionList.FirstOrDefault(exAction => exAction.unit_num == unitCount);
        }
    }
}
