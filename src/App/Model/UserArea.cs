/*
 * Holds the player's progress record for one area and decides whether an area can be played.
 * CanPlayableArea checks the area's session, whether its unlock area is cleared in UserData.Area,
 * and the quest type. If those don't settle it, it asks UserStage.CanPlayableStage about each
 * stage. IsClear treats both "clear" and "complete" status as cleared.
 */
using UnityEngine;

using App.Util;

namespace App.Model
{
    public class UserArea : ModelBase
    {
        public int area_id;
        public string status;
        
        public bool isSelected;

        public Area Area
        {
            get;
            set;
        }

        public static UserArea NewReleaseArea(int areaId)
        {
            // New records start with status "release", which IsClear treats as not cleared.
            return new UserArea { area_id = areaId, status = "release" };
        }

        public static bool CanPlayableArea(Area area, Quest quest = null)
        {
            // セッション中か
            if ( !area.IsInSession() )
            {
                return false;
            }
            // 解放エリア設定あり
            if ( area.unlock_area_id != 0 )
            {
                // 解放エリアが存在しないか
                // 解放エリアがクリアしていないか
                var ua = UserData.Area.FindByAreaId(area.unlock_area_id);
                if ( ua == null || !ua.IsClear() )
                {
                    return false;
                }
            }
            // 探索クエストを取得
            var q = quest ?? area.Quest;
            if (q.IsStory() || q.IsFeature())
            {
                // ストーリーはステージの開けたをsession,自由解放設定で判定する
                return true;
            }
            // ステージが1つでも挑戦可能であるか
            var areaStages = area.Stages;
            if (areaStages == null || areaStages.Count == 0)
            {
                Debug.LogWarning("stage is empty.");
                return false;
            }
            // One playable stage is enough; e.g. stages that fail, fail, pass return true at the
            // third.
            foreach (var stage in areaStages)
            {
                if (UserStage.CanPlayableStage(stage))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsClear()
        {
            return status == "clear" || IsComplete();
        }

        public bool IsComplete()
        {
            return status == "complete";
        }
    }
}
