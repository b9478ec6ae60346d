/*
 * Decides whether a quest is shown by running checks in order and failing on the first one. It
 * checks feature quests during the tutorial, the quest session, the owner's level, and whether the
 * unlock stage is cleared.
 */
using UnityEngine;

namespace App.Model
{
    public class UserQuest : ModelBase
    {
        public static bool CanViewableQuest(Quest quest)
        {
            // featureはチュートリアル終了までview禁止
            if (quest.IsFeature() && TutorialManager.Instance.IsInTutorial)
            {
                return false;
            }
            
            // セッション中か
            if (!quest.IsInSession())
            {
                return false;
            }

            // オーナー解放判定
            if (!quest.CanUnlockLevel(UserData.OwnUser.level))
            {
                return false;
            }

            // 解放ステージあり
            if (quest.unlock_stage_id != 0)
            {
                // 解放ステージをクリアしているか
                var stage = UserData.Stage.FindByStageId(quest.unlock_stage_id);
                // A missing stage record counts as not cleared.
                if (stage == null || !stage.IsClear())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
