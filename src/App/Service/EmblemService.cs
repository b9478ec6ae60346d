/*
 * Runs four emblem operations against the server: creating from a recipe, enhancing one user
 * emblem with another, equipping a set of emblems on one unit, and unequipping from several units.
 * Each coroutine builds a string dictionary of form fields, awaits the request and stores the
 * parsed response in the property named after the operation. That property can hold null if the
 * request produced no result. The nested response types describe what each endpoint returns beyond
 * CommonResponse.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Service;

namespace App.Service
{
    public class EmblemService : ServiceBase
    {
        public EmblemService.ResponseEmblemCreate EmblemCreate { get; protected set; }
        public EmblemService.ResponseEmblemEnhance EmblemEnhance { get; protected set; }
        public EmblemService.ResponseEmblemEquip EmblemEquip { get; protected set; }
        public EmblemService.ResponseEmblemUnequip EmblemUnequip { get; protected set; }

        //----------------------------------------------------
        public IEnumerator RequestCreate(App.Model.EmblemCreate create, bool isTutorial)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("emblem_id", create.recipe.emblem_id.ToString());
            // The count comes from the model's GetCreateCount, not from the recipe.
            datas.Add("create_count", create.GetCreateCount().ToString());
            // Outside the tutorial the is_tutorial key is left out entirely rather than sent as 0.
            if (isTutorial)
            {
                datas.Add("is_tutorial", "1");
            }

            var request = new HttpClient<EmblemService.ResponseEmblemCreate>("emblem/create");
            yield return request.Execute(datas, true, true, null, true);

            var responseEmblemCreate = request.GetResult();
            this.EmblemCreate = responseEmblemCreate;
        }

        public IEnumerator RequestEnhance(int baseUserEmblemId, int matUserEmblemId)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("base_user_emblem_id", baseUserEmblemId.ToString());
            datas.Add("material_user_emblem_id", matUserEmblemId.ToString());

            var request = new HttpClient<EmblemService.ResponseEmblemEnhance>("emblem/enhance");
            yield return request.Execute(datas, true, true, null, true);

            var responseEmblemEnhance = request.GetResult();
            this.EmblemEnhance = responseEmblemEnhance;
        }

        public IEnumerator RequestEquip(int unitId, List<int> emblemIds)
        {
            // The listed fields for the emblem ids are built by HttpClient's helper first, and the
            // unit id is added to that same dictionary afterwards.
            Dictionary<string, string> datas = HttpClient.CreateListedPostData("equip_emblems", emblemIds.ToArray(), string.Empty, 1);
            datas.Add("user_unit_id", unitId.ToString());

            var request = new HttpClient<EmblemService.ResponseEmblemEquip>("emblem/equip");
            yield return request.Execute(datas, true, true, null, true);

            var responseEmblemEquip = request.GetResult();
            this.EmblemEquip = responseEmblemEquip;
        }

        public IEnumerator RequestUnequip(List<int> unitIds)
        {
            // The unit ids are the only fields sent; no emblem ids are needed to unequip.
            Dictionary<string, string> datas = HttpClient.CreateListedPostDataIndexSafe("user_unit_ids", unitIds.ToArray());

            var request = new HttpClient<EmblemService.ResponseEmblemUnequip>("emblem/unequip");
            yield return request.Execute(datas, true, true, null, true);

            var responseEmblemUnequip = request.GetResult();
            this.EmblemUnequip = responseEmblemUnequip;
        }

        /// <summary>
        /// user_emblems holds the emblems the create call returned.
        /// </summary>
        public class ResponseEmblemCreate : CommonResponse
        {
            public List<UserEmblem> user_emblems;
        }

        /// <summary>
        /// is_success is a field of its own next to the common fields, so it is read separately
        /// from the response's error state.
        /// </summary>
        public class ResponseEmblemEnhance : CommonResponse
        {
            public bool is_success;
        }

        /// <summary>
        /// The equip and unequip responses add no fields, so callers can read only the common
        /// fields.
        /// </summary>
        public class ResponseEmblemEquip : CommonResponse
        {
        }

        public class ResponseEmblemUnequip : CommonResponse
        {
        }
    }
}
