/*
 * Wraps two calls on a user unit: choosing a growth tree through "dliver/setGrowthTree" and
 * levelling up through "dliver/levelup". The growth-tree request builds its own form fields, while
 * the level-up request takes them ready-made from the Enhance model. Each coroutine stores its
 * parsed result in the matching property for the caller to read after it ends.
 */
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class DliverService : ServiceBase
	{
		public ResponseDliverSetGrowthTree		ResponseDliverSetGrowthTree{ get; protected set; }
        public ResponseDliverLevelup ResponseDliverLevelup { get; protected set; }
		//----------------------------------------------------
		public IEnumerator RequestDliverSetGrowthTree(int unitId, int growthTreeNum)
		{
			var reqParams = new Dictionary<string, string>();
			reqParams.Add("user_unit_id", unitId.ToString());
			reqParams.Add("dliver_growth_tree_num", growthTreeNum.ToString());

			var request = new HttpClient<ResponseDliverSetGrowthTree>("dliver/setGrowthTree");

			yield return request.Execute(
					reqParams,
					true,
					true,
					null,
                    true
					);

			ResponseDliverSetGrowthTree = request.GetResult();
		}

        /// <summary>
        /// All form fields come from enhance.GetAPIParams, so any change to what is sent belongs in
        /// that model.
        /// </summary>
        public IEnumerator RequestDliverLevelup(App.Model.UnitUpdate.Dliver.Enhance enhance)
        {
            var request = new HttpClient<ResponseDliverLevelup>("dliver/levelup");

            yield return request.Execute(
                enhance.GetAPIParams(),
                true,
                true,
                null,
                true
                );

            ResponseDliverLevelup = request.GetResult();
        }
    }
}
