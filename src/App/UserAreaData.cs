/*
 * Keeps the player's area records in the inherited list and looks them up by area id, returning
 * the first match. Merge and FindOrNewByAreaId create a "release" record when none exists, so
 * later lookups find it. Add itself never checks for duplicates.
 */
using App.Model;

namespace App
{
    public class UserAreaData : BaseUserData<UserArea>
    {
        public UserArea FindByAreaId(int areaId)
        {
            return list.Find(model => model.area_id == areaId);
        }

        public UserArea FindOrNewByAreaId(int areaId)
        {
            var userArea = FindByAreaId(areaId);
            if (userArea == null)
            {
                userArea = UserArea.NewReleaseArea(areaId);
                Add(userArea);
            }
            return userArea;
        }

        public void Add(UserArea userArea)
        {
            list.Add(userArea);
        }

        public void Merge(UserArea src)
        {
            if ( src == null ) 
            {
                UnityEngine.Debug.LogError("src is null.");
                return;
            }

            var dest = FindByAreaId(src.area_id);
            if ( dest == null )
            {
                dest = UserArea.NewReleaseArea(src.area_id);
                Add(dest);
            }
            // Only status is taken from the server copy.
            dest.status = src.status;
        }
    }
}
