/*
 * Fills each master data store from either a locally cached asset bundle or the server. All public
 * coroutines pass a table name and a Data store to the one private loader. The loader times each
 * load under the key "MasterLoad_" plus the table name. It tries MasterAssetDownloadService's
 * cache first, and only when the cache yields null does it call "master/loadall/{table}". A failed
 * server load is reported through onLoadError and leaves the store untouched. The coroutine still
 * ends normally, so the callback is the only signal of failure.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace App.Service
{
    public class MasterService : ServiceBase
    {
        /// <summary>マスターデータのロード中にエラーが起こった時のコールバック。</summary>
        public UnityAction<string, App.Core.AppError> onLoadError;

        /// <summary>
        /// masterテーブルからきたレスポンスを使ってマスターデータの初期化を行います。
        /// </summary>
        /// <typeparam name="TModel">マスターデータのModel型。</typeparam>
        /// <param name="table">masterテーブルで格納したテーブル名。</param>
        /// <param name="data">初期化を行うクラス。</param>
        private System.Collections.IEnumerator RequestLoad<TModel>(string table, IData<TModel> data) where TModel : App.Model.ModelBase
        {
            // Starts a timing record; for table "unit" the key is "MasterLoad_unit", which both
            // Finish calls below must match exactly.
            Util.TimeReportManager.Instance.Record($"MasterLoad_{table}");
            TModel[] cachedModel = null;

            // The cache is consulted only for build levels other than Develop, Feature and Local;
            // on those three levels every load goes to the server.
            if (global::Resource.MasterAssetDownloadService.CanLoadMasterAssetCache())
            {
                // Get returns null when no matching asset class exists or the cache lookup throws,
                // for example when GetAll never ran, and that null sends the load to the server. A
                // found but mismatched asset gives an empty array instead, which counts as a cache
                // hit.
                cachedModel = global::Resource.MasterAssetDownloadService.Get<TModel>();
            }

            if (cachedModel != null)
            {
                // A cache hit initialises the store from the array directly and sends no request
                // at all.
                data.InitFromArray(cachedModel);
            }
            else
            {
                //APIからロード
                var client = new HttpClient<CommonResponse<TModel[]>>("master/loadall/" + table);
                yield return client.Execute();
                CommonResponse<TModel[]> result = client.GetResult();

                // A missing reply and a reply carrying an error block are treated alike as
                // failure.
                if(result == null || result.IsError)
                {
                    // The timer is finished here because the yield break below skips the Finish at
                    // the end of the method.
                    Util.TimeReportManager.Instance.Finish($"MasterLoad_{table}");
                    // マスタロードでエラーが返却されたとき
                    if (this.onLoadError != null)
                    {
                        // The error object is built from the client's own response member rather
                        // than from the parsed result, which may be null.
                        this.onLoadError(table, new App.Core.AppError(client.response));
                    }
                    // Ending here skips InitFromArray, so the store keeps whatever data it held
                    // before this load.
                    yield break;
                }

                // At this point result is non-null and error-free, so the store receives the array
                // the server sent in its response field.
                data.InitFromArray(result != null ? result.response : new TModel[0]);
            }

            Util.TimeReportManager.Instance.Finish($"MasterLoad_{table}");
            yield break;
        }

        /// <summary>ユニットデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadUnit()
        {
            // Each wrapper starts RequestLoad as its own coroutine through
            // App.Core.Coroutine.BeginCoroutine and waits for it. The string is both the URL
            // suffix, giving "master/loadall/unit", and part of the timing key. The model type of
            // the store, not the string, decides which cached asset is looked up.
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("unit",  Data.Unit));
        }

        /// <summary>レベルデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadLevel()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("level", Data.Level));
        }

        /// <summary>ガチャ召還データの通信。</summary>
        public System.Collections.IEnumerator RequestLoadSummon()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("summon", Data.Summon));
        }

        /// <summary>定数データの通信。</summary>
        public System.Collections.IEnumerator RequestLoadConstant()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("constant", Data.Constant));
        }

        /// <summary>APデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadAp()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("ap", Data.Ap));
        }

        /// <summary>アイテムデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadItem()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("item", Data.Item));
        }

        /// <summary>アイテムレシピの通信。</summary>
        public System.Collections.IEnumerator RequestLoadItemRecipe()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("item_recipe", Data.ItemRecipe));
        }

        /// <summary>ブーストデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadBoost()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("boost", Data.Boost));
        }

        /// <summary>エンブレムデータの通信。</summary>
        public System.Collections.IEnumerator RequestLoadEmblem()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("emblem", Data.Emblem));
        }

        /// <summary>エンブレムレシピの通信。</summary>
        public System.Collections.IEnumerator RequestLoadEmblemRecipe()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("emblem_recipe", Data.EmblemRecipe));
        }

        /// <summary>エンブレムレベルの通信。</summary>
        public System.Collections.IEnumerator RequestLoadEmblemLevel()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("emblem_level", Data.EmblemLevel));
        }

        /// <summary>アイコンの通信。</summary>
        public System.Collections.IEnumerator RequestLoadIcon()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("icon", Data.Icon));
        }

        /// <summary>BGMの通信。</summary>
        public System.Collections.IEnumerator RequestLoadBgm()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("bgm", Data.Bgm));
        }

        /// <summary>家具の通信。</summary>
        public System.Collections.IEnumerator RequestLoadHousingItem()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("housing_item", Data.HousingItem));
        }

        /// <summary>特性の通信。</summary>
        public System.Collections.IEnumerator RequestLoadAbility()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("ability", Data.Ability));
        }

        /// <summary>詳細特性の通信。</summary>
        public System.Collections.IEnumerator RequestLoadAbilityDetail()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("ability_detail", Data.AbilityDetail));
        }

        /// <summary>追加動作の通信。</summary>
        public System.Collections.IEnumerator RequestLoadExtraAction()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("extra_action", Data.ExtraAction));
        }

        /// <summary>スペシャルスキルの通信。</summary>
        public System.Collections.IEnumerator RequestLoadSpecialSkill()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("special_skill", Data.SpecialSkill));
        }

        /// <summary>技能レベルアップデータの通信。</summary>
		public System.Collections.IEnumerator RequestLoadSkillLevelUp()
		{
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("skill_levelup", Data.SkillLevelUp));
        }

        /// <summary>進化レシピデータの通信。</summary>
		public System.Collections.IEnumerator RequestLoadEvolutionRecipe()
		{
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("evolution_recipe", Data.EvolutionRecipe));
        }

        /// <summary>ダライデータの通信。</summary>
		public System.Collections.IEnumerator RequestLoadDliver()
		{
            // The table string keeps the same spelling as the method and store names; the request
            // path is "master/loadall/dliver".
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("dliver", Data.Dliver));
        }

        /// <summary>ダライ成長データの通信。</summary>
        public System.Collections.IEnumerator RequestLoadDliverGrowth()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("dliver_growth", Data.DliverGrowth));
        }

        /// <summary>ダライレシピデータの通信。</summary>
		public System.Collections.IEnumerator RequestLoadDliverRecipe()
		{
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("dliver_recipe", Data.DliverRecipe));
        }

        /// <summary>スペシャルスキル進化データの通信。</summary>
        public System.Collections.IEnumerator RequestLoadSpecialSkillEvolution()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("special_skill_evolution", Data.SpecialSkillEvolution));
        }

        /// <summary>成長データの通信。</summary>
        public System.Collections.IEnumerator RequestLoadGrowth()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("growth", Data.Growth));
        }

        /// <summary>クエストの通信。</summary>
        public System.Collections.IEnumerator RequestLoadQuest()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("quest", Data.Quest));
        }

        /// <summary>エリアの通信。</summary>
        public System.Collections.IEnumerator RequestLoadArea()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("area", Data.Area));
        }

        /// <summary>ステージの通信。</summary>
        public System.Collections.IEnumerator RequestLoadStage()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("stage", Data.Stage));
        }

        /// <summary>奇襲の通信。</summary>
        public System.Collections.IEnumerator RequestLoadGuerrilla()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("guerrilla", Data.Guerrilla));
        }

        /// <summary>ユニットエフェクトの通信。</summary>
        public System.Collections.IEnumerator RequestLoadUnitEffect()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("unit_effect", Data.UnitEffect));
        }

        /// <summary>バナーデータの通信。</summary>
		public System.Collections.IEnumerator RequestLoadBanner()
		{
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("banner", Data.Banner));
        }

        /// <summary>ユニットの属性の通信。</summary>
		public System.Collections.IEnumerator RequestLoadUnitAttribute()
		{
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("unit_attribute", Data.UnitAttribute));
        }

        /// <summary>フィーチャーの通信。</summary>
        public System.Collections.IEnumerator RequestLoadFeature()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("feature", Data.Feature));
        }

        /// <summary>シリーズの通信。</summary>
        public System.Collections.IEnumerator RequestLoadSeries()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("series", Data.Series));
        }

        /// <summary>コンボの通信。</summary>
        public System.Collections.IEnumerator RequestLoadCombo()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("combo", Data.Combo));
        }

        /// <summary>コンボメンバーの通信。</summary>
        public System.Collections.IEnumerator RequestLoadComboMember()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("combo_member", Data.ComboMember));
        }

        /// <summary>図鑑ユニット通信。</summary>
        public System.Collections.IEnumerator RequestLoadBookUnit()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("book_unit", Data.BookUnit));
        }

        /// <summary>チュートリアルの通信。</summary>
        public System.Collections.IEnumerator RequestLoadTutorial()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("tutorial", Data.Tutorial));
        }

        /// <summary>戦闘ステートの補正率の通信。</summary>
        public System.Collections.IEnumerator RequestLoadBattleStateRate()
        {
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("battle_state_rate", Data.BattleStateRate));
        }

        /// <summary>
        /// ギルド特殊報酬条件の通信
        /// </summary>
        public System.Collections.IEnumerator RequestLoadGuildCondition()
        {
            // Like every wrapper, this completes normally even when the load fails, so a caller
            // chaining several loads must watch onLoadError to notice a failure.
            yield return App.Core.Coroutine.BeginCoroutine(RequestLoad("guild_condition", Data.GuildCondition));
        }
    }
}
