/*
 * Reply from "dliver/setGrowthTree" carrying the user unit after the change.
 */
using App.Model;

namespace App.Service
{
	public class ResponseDliverSetGrowthTree : CommonResponse
	{
        public UserRider after;
    }
}
