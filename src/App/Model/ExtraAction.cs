
/*
 * Auto-battle extra action record; GetAbility looks up ability_id and caches only a non-null
 * result, so a missing ability is looked up again on each call.
 */
namespace App.Model
{
    /// <summary>
    /// オート戦で発動する特殊行動
    /// </summary>
    public class ExtraAction : ModelBase
    {

        public long battle_style_ex;
        public int unit_num;
        public int probability;
        public long ability_id;

        private Ability ability;

        /// <summary>
        /// <para>ability キャッシュ済みの場合は、キャッシュしたデータを使用</para>
        /// <para>ability キャッシュ済みでない場合は、取得した後にキャッシュ</para>
        /// </summary>
        public Ability GetAbility()
        {
            ability = ability ?? Data.Ability.GetByKey(ability_id);
            return ability;
        }
    }
}
